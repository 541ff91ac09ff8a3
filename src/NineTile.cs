/*
 * Builds a nine-slice frame of textured planes around this object's BoxCollider. Do9Tile creates
 * one plane per texture in the set that nineTileSetIdx selects from GUIController.me, then calls
 * PositionTiles. PositionTiles sizes corners by texture size times a scale and stretches the edges
 * and middle over what the corners leave of the collider. Each tile after the first is chained to
 * its left or upper neighbour. Reset destroys the tiles and rebuilds them, optionally on a new
 * collider, and Start applies the inspector padding and center before any tiling.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class NineTile : MonoBehaviour {
  public static bool doNineTile = true;
  /// <summary>
  /// Indices run row by row from the top-left, so i % 3 == 0 marks a row start and i - 3 is the
  /// tile directly above.
  /// </summary>
  private const int TL = 0;
  private const int T = 1;
  private const int TR = 2;
  private const int L = 3;
  private const int M = 4;
  private const int R = 5;
  private const int BL = 6;
  private const int B = 7;
  private const int BR = 8;
  public int nineTileSetIdx = 0; // Index into GUIController of all of the availble nine Tile Sets. 
  public float overrideScale; // Scale to apply.  If 0, the default set scale will be used.
  public float zOffset; // For pushing in or out.
  public Vector2 padding; // Pad collider in x and y.
  public Vector3 colliderCenter; // Collider center override.
  public bool nineTileOnStart = false;
  private Vector3 lockPos = Vector3.zero;
  private BoxCollider bBox;
  private List<GameObject> tileGOs = new List<GameObject>();
  private Dictionary<int, Vector3> overrideCornerSizes = new Dictionary<int, Vector3>();
  /// <summary>
  /// Any nonzero value, negative included, replaces both GUIController.scale and the set's corner
  /// sizes in PositionTiles.
  /// </summary>
  private bool OverridingScale {get {return (overrideScale != 0);}}

  private void Start() {
    ApplyColliderSettings();

    if (nineTileOnStart) {
      Do9Tile();
    }
  }

  public void Do9Tile() {
    // The static switch turns tiling off for every instance, and tileGOs is left as it was.
    if (!doNineTile) {
      return;
    }

    // Get set.
    NineTileSet set = GUIController.me.allNineTileSets[nineTileSetIdx];

    bBox = GetComponent<BoxCollider>();

    // tileGOs must be empty beforehand, as Reset makes it, so that tileGOs[i] lines up with
    // set.tiles[i] in PositionTiles.
    for (int i = 0; i < set.tiles.Length; i++) {
      Texture2D tile = set.tiles[i];

      // instantiate
      GameObject tileGO = Instantiate(set.ULPivotPlane) as GameObject;

      // Only the top-left tile is parented here; PositionTiles parents the rest after placing them
      // in world space.
      if (i == TL) {
        tileGO.transform.parent = transform;
        tileGO.transform.localPosition = bBox.center + new Vector3(-bBox.size.x, bBox.size.y, 0);
      }

      // set texture.
      tileGO.renderer.material.mainTexture = tile;
      tileGO.name = tile.name;

      tileGOs.Add(tileGO);
    } // End foreach tile in set.

    // Make sure all are positioned correctly. 
    PositionTiles();
  } // End Do9Tile ().

  public void PositionTiles() {

    bBox = GetComponent<BoxCollider>();

    // Get set.
    NineTileSet set = GUIController.me.allNineTileSets[nineTileSetIdx];

    float scallar = GUIController.scale;

    // Deal with overrides.
    Dictionary<int, Vector3> cornerSizes = set.cornerSizes;
    if (OverridingScale) {
      // Create new corner sizes.
      foreach (int corner in GUIController.corners) {
        // Example: a 16 by 12 corner texture with overrideScale 0.5 gives a corner size of 8 by 6.
        // The field dictionary is kept and reused on later calls.
        overrideCornerSizes[corner] = new Vector3((set.tiles[corner].width) * overrideScale, (set.tiles[corner].height) * overrideScale, 1);
      }

      // Set scallar
      scallar = overrideScale;
      cornerSizes = overrideCornerSizes;
    }

    // Both bounds are checked, so a tile list shorter than the set is processed without index
    // errors.
    for (int i = 0; i < set.tiles.Length && i < tileGOs.Count; i++) {
      Texture2D tile = set.tiles[i];

      GameObject go = tileGOs[i];

      // Position and Scale
      if (i == TL) {
        // Puts the top-left tile at the collider's top-left corner in local space; for example,
        // center (0,0,0) and size (4,2,1) give (-2,1,0).
        go.transform.localPosition = bBox.center + new Vector3(-bBox.size.x / 2f, bBox.size.y / 2f, 0);
      }

      switch (i) {
      case TL:
      case TR:
      case BL:
      case BR:
        go.transform.localScale = new Vector3((tile.width) * scallar, (tile.height) * scallar, 1);
        break;
      case T:
        // Edges fill what the corners leave: a collider 10 wide with corner widths 2 and 2 gives a
        // top edge 6 wide, as high as the top-left corner.
        go.transform.localScale = new Vector3((bBox.size.x - cornerSizes[TL].x - cornerSizes[TR].x), cornerSizes[TL].y, 1);
        break;
      case B:
        go.transform.localScale = new Vector3((bBox.size.x - cornerSizes[BL].x - cornerSizes[BR].x), cornerSizes[BL].y, 1);
        break;
      case L:
        float h = (bBox.size.y - cornerSizes[BL].y - cornerSizes[TL].y);
        // Clamping keeps the scale from going negative when the corners together are taller than
        // the collider.
        if (h < 0) {
          h = 0;
        }

        go.transform.localScale = new Vector3((cornerSizes[TL].x), h, 1);
        break;
      case R:
        float ho = (bBox.size.y - cornerSizes[BL].y - cornerSizes[TR].y);
        if (ho < 0) {
          ho = 0;
        }

        go.transform.localScale = new Vector3((cornerSizes[TR].x), ho, 1);
        break;
      case M:
        float hf = (bBox.size.y - cornerSizes[BL].y - cornerSizes[TL].y);
        if (hf < 0) {
          hf = 0;
        }

        go.transform.localScale = new Vector3((bBox.size.x - cornerSizes[TL].x - cornerSizes[TR].x), hf, 1);
        break;
      }

      if (i != TL) {
        // A tile not at a row start is placed at the previous tile's position minus its world
        // width along its right axis. A row start is offset downward from the tile above by that
        // tile's world height.
        if (i % 3 != 0) {
          lockPos = tileGOs[i - 1].transform.position - (tileGOs[i - 1].transform.lossyScale.x * tileGOs[i - 1].transform.right.normalized);
        } else {
          lockPos = tileGOs[i - 3].transform.position + (tileGOs[i - 3].transform.lossyScale.y * -tileGOs[i - 1].transform.up.normalized);
        }

        go.transform.position = lockPos;
      }

      // Parenting after the world position is set keeps the placed position, while later moves of
      // this object carry the tile along.
      if (i != TL) {
        go.transform.parent = transform;
      }

      // The chaining above reads this rotation from earlier tiles, so each tile has to be turned
      // before the next one is placed.
      go.transform.localEulerAngles = Vector3.up * 180;
    }

    if (zOffset != 0) {
      foreach (GameObject o in tileGOs) {
        // Runs after layout, so the whole frame moves along each tile's forward axis by the same
        // amount.
        o.transform.position += (o.transform.forward.normalized * zOffset);
      }
    }
  }

  // Reset
  public void Reset(bool recreateCollider = false) {
    foreach (GameObject c in tileGOs) {
      Destroy(c);
    } // End foreach tile object.

    // Wipe out tileGos
    tileGOs.Clear();

    if (recreateCollider) {
      BoxCollider oldCollider = GetComponent<BoxCollider>();
      gameObject.AddComponent<BoxCollider>(); // first, as the one this tile requires can't be removed while it is the only one
      if (oldCollider) {
        Destroy(oldCollider);
      }

      // Unity defers Destroy to the end of the frame, so tiling waits for a delayed call in which
      // GetComponent finds only the new collider.
      Utility.DelayFunction(float.Epsilon, () => {
        ApplyColliderSettings();
        Do9Tile();
      });
    } else {
      Do9Tile();
    }
  }

  /// \fn ApplyColliderSettings()
  /// <summary>
  /// Handle collider sizes from inspector.
  /// </summary>
  ///
  private void ApplyColliderSettings() {
    // Padding is added to the collider's current size, so each call grows it again; a fresh
    // collider from Reset starts at its default size.
    if (padding != Vector2.zero) {
      BoxCollider bc = GetComponent<BoxCollider>();
      bc.size = bc.size + new Vector3(padding.x, padding.y, 0);
    }

    if (colliderCenter != Vector3.zero) {
      BoxCollider bc = GetComponent<BoxCollider>();
      bc.center = colliderCenter;
    }
  }
}
