using UnityEngine;

// Convenience class to hold cleanup string routines
public static class UtilStrings
{
    // Clean up whitespace
    public static string TrimSpace( string untrimmed )
    {
        // Was this even a string? Return an empty string if not.
        if( string.IsNullOrEmpty( untrimmed ) )
        {
            // Null and empty input both give an empty string.
            return string.Empty;
        }

        // If so, go ahead and trim the whitespace
        return untrimmed.Trim();
    }

    // Replace potentially unsafe characters
    public static string ReplaceUnsafeChars( string source )
    {
        // Ampersands must be replaced first, or the &apos; and &quot; added below would become
        // &amp;apos; and &amp;quot;.
        source = source.Replace( "&", "&amp;" );
        source = source.Replace( "'", "&apos;" );
        source = source.Replace( "\"", "&quot;" );
        return source;
    }
}
