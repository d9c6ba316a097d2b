/*
 * Empty MonoBehaviour that serves as the base type for building levels.
 */
using UnityEngine;

public class BuildingLevelController : MonoBehaviour
{

}
