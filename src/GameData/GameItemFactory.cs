/*
 * Empty abstract component base that the unit factory types derive from.
 */
using UnityEngine;

namespace GameData
{
	public abstract class GameItemFactory : MonoBehaviour
	{
	}
}
