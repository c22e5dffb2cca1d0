/*
 * At Start, and only if the generator reports generationDone, spawns the player in a random
 * startRoom position and points the Cinemachine camera at the PlayerHead. It then bakes the
 * NavMesh and places keys, enemies and the boss. If generation is not done at that moment, nothing
 * spawns, because Start runs only once.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.AI;
using Unity.AI.Navigation;

public class SpawnPlayer : MonoBehaviour
{
    [SerializeField] GameObject playerPrefab;
    [SerializeField] Generator3D generator;
    [SerializeField] CinemachineCamera cinemachineCamera;
    [SerializeField] GameObject keyPrefab;
    [SerializeField] GameObject enemyPrefab;
    [SerializeField] GameObject bossPrefab;
    [SerializeField] int numEnemies = 5;
    Vector3 spawnPoint;

    private void Start()
    {
        if (generator.generationDone)
        {
            // Get a random room position
            Vector3Int startPosition = generator.GetRandomRoomPosition("startRoom");
            spawnPoint = startPosition;

            // Spawn the player at the spawn point
            spawnPoint = new Vector3(spawnPoint.x + 0.5f, spawnPoint.y + 1f, spawnPoint.z + 0.5f);
            Debug.Log("Spawn point: " + spawnPoint);

            Instantiate(playerPrefab, spawnPoint, Quaternion.identity);
            // Instantiate returns an active object, so the freshly spawned player's head is
            // already findable by tag here.
            cinemachineCamera.Target.TrackingTarget = GameObject.FindGameObjectWithTag("PlayerHead").transform;
            
            // The NavMesh is baked after the player exists and before any enemies or the boss are
            // placed.
            BuildNavMesh();
            
            SpawnKeys();

            SpawnEnemies();
        }
    }

    void BuildNavMesh()
    {
        FindAnyObjectByType<NavMeshSurface>().BuildNavMesh();
    }

    void SpawnKeys()
    {
        List<Vector3Int> keyRoomPositions = generator.GetKeyRoomPositions();
        foreach (Vector3Int position in keyRoomPositions)
        {
            // Each key goes half a unit into its position and 0.12 up, one key per position the
            // generator returns.
            Vector3 cords = new Vector3(position.x + 0.5f, position.y + 0.12f, position.z + 0.5f);
            Instantiate(keyPrefab, cords, Quaternion.identity);
        }
    }

    void SpawnEnemies()
    {
        for (int i = 0; i < numEnemies; i++)
        {
            // Get a random room position for enemies
            Vector3Int position = generator.GetRandomRoomPosition("room");
           
            Vector3 spawnPosition = new Vector3(position.x + 0.5f, position.y + 0.17f, position.z + 0.5f);
            // A generator result of (0, 0, 0) maps to (0.5, 0.17, 0.5) and is rejected. The i--
            // repeats that iteration, so only accepted positions count toward numEnemies.
            if (spawnPosition != new Vector3(0.5f, 0.17f, 0.5f))
            {
                Instantiate(enemyPrefab, spawnPosition, Quaternion.identity);
            }
            else
            {
                i--;
            }
        }

        // get random position in endroom
        Vector3Int endPosition = generator.GetRandomRoomPosition("endRoom");
        Vector3 endSpawnPosition = new Vector3(endPosition.x + 0.5f, endPosition.y + 0.17f, endPosition.z + 0.5f);
        Instantiate(bossPrefab, endSpawnPosition, Quaternion.identity);
    }
}
