/*
 * Spawns short rows of collectible prefabs ahead of the player's car and now and then eases the
 * world's horizon-bending curvature toward a random nearby value. Update first waits until a
 * selected car with a WheelDrive_HN component exists, then runs the spawn check and the curvature
 * check every frame. Both checks are gated by timestamps and by the car's current speed, and each
 * hands the actual work to a coroutine. The curvatureChanging flag stops a second curvature
 * coroutine from starting while one is still running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Battlehub.HorizonBending;

public class CollectibleManager : MonoBehaviour
{
    public Transform[] collectiblePrefabs;
    /// <summary>
    /// Time.time before which no new batch may spawn.
    /// </summary>
    float spawnTime;

    WheelDrive_HN wheelDrive;

    float curvatureTime;
    Vector3 curvatureVector;
    Vector3 newCurvatureVector;

    float downTime;
    int down;

    bool curvatureChanging;

    Transform selectedCar;

    Transform spawnPoint;

    void Start()
    {
        // The first batch can appear no sooner than 5 s after Start.
        spawnTime = Time.time + 5f;
        selectedCar = CarHolderManager.ins.getSelectedCar();
        if (selectedCar)
        {
            wheelDrive = selectedCar.GetComponent<WheelDrive_HN>();
        }

        curvatureTime = Time.time;
        // Starting curvature, and also the base that later random offsets build on.
        curvatureVector = new Vector3(0, 0, 0.5f);
        newCurvatureVector = curvatureVector;

        curvatureChanging = false;

        downTime = Time.time;

        // Needs a scene object named SpawnPoint; without one, Find returns null and reading
        // transform throws.
        spawnPoint = GameObject.Find("SpawnPoint").transform;
    }
 
    void Update()
    {
        // The car may not be selected yet at Start, so this retries every frame and does nothing
        // else until it is found.
        if (wheelDrive == null)
        {
            selectedCar = CarHolderManager.ins.getSelectedCar();
            if (selectedCar)
            {
                wheelDrive = selectedCar.GetComponent<WheelDrive_HN>();
            }
            return;
        }

        
        spawnCollectable();
        changeCurvature();
    }

    void spawnCollectable()
    {
        if (spawnTime > Time.time)
        {
            return;
        }
        // A slow car returns without moving spawnTime, so a batch fires as soon as speed reaches
        // 80.
        if (wheelDrive.getCurrentSpeed() < 80)
        {
            return;
        }
        // The int Range excludes its maximum, so the index covers every prefab and the amount is 2
        // to 4.
        int collectibleIndex = Random.Range(0, collectiblePrefabs.Length);
        int amount = Random.Range(2, 5);
        float ranX = Random.Range(-3.0f, 3.0f);
        StartCoroutine(spawnCollectibleCoroutine(amount, collectibleIndex));
        // The next batch comes 2 to 4 s later (1 plus a value from 1 to 3).
        spawnTime = Time.time + 1.0f + Random.Range(1, 3f);
    }

    IEnumerator spawnCollectibleCoroutine(int amount, int index)
    {
        // Index 0 uses this single randX for the whole row, so its items line up in one lane;
        // index 1 rolls a new offset for each item, and any other index places nothing.
        float randX = Random.Range(-7.0f, 7.0f);

        for (int i = 0; i < amount; i++)
        {
            Transform collectible;
            if (index == 0)
            {
                // Placed 150 units ahead along the spawn point's forward, plus 10 per item (i = 2
                // gives 170); x and y are then replaced by the spawn point's x plus randX and the
                // car's height plus 1.
                collectible = Instantiate(collectiblePrefabs[index], wheelDrive.transform.position + spawnPoint.transform.forward * (150f + i * 10f), Quaternion.identity);
                collectible.position = new Vector3(spawnPoint.position.x + randX, wheelDrive.transform.position.y + 1f, collectible.position.z);
                // Items are destroyed after 30 seconds, so missed ones do not pile up.
                Destroy(collectible.gameObject, 30f);
                // Spaces item creation 0.05 s apart.
                yield return new WaitForSeconds(0.05f);
            }
            else if (index == 1)
            {
                randX = Random.Range(-7.0f, 7.0f);
                collectible = Instantiate(collectiblePrefabs[index], wheelDrive.transform.position + spawnPoint.transform.forward * (150f + i * 10), Quaternion.identity);
                collectible.eulerAngles = new Vector3(0, Random.Range(0, 360f), 0);
                collectible.position = new Vector3(spawnPoint.position.x + randX, wheelDrive.transform.position.y + 0.1f, collectible.position.z);
                Destroy(collectible.gameObject, 30f);
                yield return new WaitForSeconds(0.05f);
            }
        }
        yield return null;
    }

    void changeCurvature()
    {
        if (curvatureTime > Time.time)
        {
            return;
        }
        if (curvatureChanging)
        {
            return;
        }
        // Curvature changes only happen at 100 or more, a higher threshold than spawning.
        if (wheelDrive.getCurrentSpeed() < 100)
        {
            return;
        }

        // down reads -1 for the 10 s after downTime passes; after that, downTime moves 10 s ahead
        // and down becomes 1 until it is reached again.
        if (downTime <= Time.time && downTime > Time.time - 10f)
        {
            down = -1;
        }
        else if (downTime <= Time.time - 10f)
        {
            downTime = Time.time + 10f;
            down = 1;
        }
            

        // Offsets add to the current vector, so the curvature wanders randomly instead of
        // returning to its start.
        newCurvatureVector = curvatureVector + new Vector3(Random.Range(-0.05f, 0.05f), Random.Range(-0.25f, 0.25f), Random.Range(-0.25f, 0.25f));
        StartCoroutine(changeCurvatureCoroutine());
        // At least 15 s pass before the next change is considered.
        curvatureTime = Time.time + 15f;
    }

    IEnumerator changeCurvatureCoroutine()
    {
        curvatureChanging = true;
        // Eases by Lerp steps every 0.05 s until within 0.001 of the target.
        while ((curvatureVector - newCurvatureVector).magnitude > 0.001f)
        {
            // t is Time.deltaTime on each 0.05 s step, so with deltaTime 0.016 about 1.6% of the
            // remaining gap closes per step.
            curvatureVector = Vector3.Lerp(curvatureVector, newCurvatureVector, Time.deltaTime);
            HB.ApplyCurvature(curvatureVector);
            yield return new WaitForSeconds(0.05f);
        }
        // Snaps the stored value to the exact target once it is within tolerance.
        curvatureVector = newCurvatureVector;
        curvatureChanging = false;
        yield return null;
    }
}
