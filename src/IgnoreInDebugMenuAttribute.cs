using System;

/// <summary>
/// This is useful for classes with a lot of fields that shouldn't show up in the debug menu's Inspector.
/// </summary>

public class IgnoreInDebugMenuAttribute : Attribute
{

}
