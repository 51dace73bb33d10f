/*
 * Recycles a fixed ring of road tiles by moving the rearmost tile to the far end once the car has
 * gone past the middle tile. createTile is the entry point and acts only while the game state is
 * Running; increaseTileIndex allows at most one advance per second.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoadGenerator : MonoBehaviour
{
    public List<Transform> tiles;
    private int tileIndex;
    /// <summary>
    /// Spacing between tiles along world z.
    /// </summary>
    private float tileLength = 480f;

    private float lastTileTime;

    public static RoadGenerator ins;

    private void Awake()
    {
        ins = this;
    }
    void Start()
    {
        tileIndex = 0;
        lastTileTime = Time.time;
    }

    void increaseTileIndex()
    {
        // Calls within 1 s of the last accepted one are ignored.
        if (Time.time - lastTileTime < 1.0f)
        {
            return;
        }
        lastTileTime = Time.time;
        tileIndex += 1;
        
        Debug.Log("tile index: " + tileIndex);

        // With 4 tiles, reaching index 3 moves tile 0 forward by 4 × 480 = 1920, rotates it to the
        // end of the list and sets the index back to 2, so each later advance recycles one tile.
        if (tileIndex == tiles.Count / 2 + 1)
        {
            tiles[0].position = tiles[0].position + new Vector3(0, 0, tileLength * tiles.Count);
            Transform firstTile = tiles[0];
            tiles.RemoveAt(0);
            tiles.Add(firstTile);
            tileIndex = tiles.Count / 2;
            Debug.Log("Tile created. tile index: " + tileIndex);
        }
    }
    public void createTile()
    {
        if (CarGameManager.ins.gameState != CarGameManager.GameState.Running)
        {
            return;
        }
        increaseTileIndex();
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
