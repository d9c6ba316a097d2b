/*
 * Subclass of BuildingLevelController that adds nothing to its empty base.
 */
using UnityEngine;

public class BuildingFirstLevel : BuildingLevelController
{
}
