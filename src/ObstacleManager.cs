/*
 * Spawns small groups of obstacle prefabs ahead of the selected car at random intervals once the
 * car is fast enough. As with collectibles, Update keeps trying to find the car's WheelDrive_HN
 * until one exists, and then a timestamp and a speed check decide when a coroutine places a group.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObstacleManager : MonoBehaviour
{
    public Transform[] obstaclePrefabs;
    float spawnTime;

    WheelDrive_HN wheelDrive;

    Transform selectedCar;

    Transform spawnPoint;
    void Start()
    {
        // No obstacles appear for the first 15 s.
        spawnTime = Time.time + 15f;
        selectedCar = CarHolderManager.ins.getSelectedCar();
        if (selectedCar)
        {
            wheelDrive = selectedCar.GetComponent<WheelDrive_HN>();
        }

        spawnPoint = GameObject.Find("SpawnPoint").transform;

    }

    // Update is called once per frame
    void Update()
    {
        if (wheelDrive == null)
        {
            selectedCar = CarHolderManager.ins.getSelectedCar();
            if (selectedCar)
            {
                wheelDrive = selectedCar.GetComponent<WheelDrive_HN>();
            }
            return;
        }
       

        spawnObstacle();
    }
    void spawnObstacle()
    {
        if (spawnTime > Time.time)
        {
            return;
        }
        if (wheelDrive.getCurrentSpeed() < 80)
        {
            return;
        }
        int obstacleIndex = Random.Range(0, obstaclePrefabs.Length);
        // 1 to 3 obstacles per group, since the int maximum is excluded.
        int amount = Random.Range(1, 4);
        StartCoroutine(spawnObstacleCoroutine(amount, obstacleIndex));
        // The next group comes 3 to 8 s later.
        spawnTime = Time.time + Random.Range(3f, 8f);
    }

    IEnumerator spawnObstacleCoroutine(int amount, int index)
    {
        for (int i = 0; i < amount; i++)
        {
            // Each obstacle gets its own lateral offset, from -8 to 8.
            float randX = Random.Range(-8.0f, 8.0f);
            // Spaced 25 units apart starting 150 ahead; i = 2 lands at 200.
            Transform obstacle = Instantiate(obstaclePrefabs[index], wheelDrive.transform.position + spawnPoint.transform.forward * (150f + i * 25f), Quaternion.identity);
            // The prefab must carry an Obstacle component, and its yCorrection sets the height
            // relative to the car.
            obstacle.position = new Vector3(spawnPoint.position.x + randX, wheelDrive.transform.position.y + obstacle.GetComponent<Obstacle>().yCorrection, obstacle.position.z);
            // Yaw falls between 30 and 150 degrees.
            obstacle.eulerAngles = new Vector3(0, 90f + Random.Range(-60f, 60f), 0);
            yield return new WaitForSeconds(0.05f);
        }
        yield return null;
    }
}
