/*
 * Adds nothing of its own to PopUpDialogBox and only provides a separate type.
 */
using UnityEngine;

public class SpecialPopupDialogBox : PopUpDialogBox
{
}
