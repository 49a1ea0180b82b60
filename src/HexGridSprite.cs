/*
 * Empty subclass of ELNERO_MonoBehaviour that adds no members.
 */
using UnityEngine;

public class HexGridSprite : ELNERO_MonoBehaviour
{
}
