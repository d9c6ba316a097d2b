/*
 * Declares an empty MonoBehaviour; the imported namespaces are not used inside it.
 */
using EvmeTra;
using UnityEngine;
using UnityEngine.AI;

public class BuildingsController : MonoBehaviour
{
}
