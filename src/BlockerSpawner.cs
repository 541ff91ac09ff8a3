/*
 * Marks the architect's blocker spawn point; ArchitectParts keeps a link to it.
 */
using UnityEngine;

public class BlockerSpawner : MonoBehaviour
{
}
