/*
 * Positions itself on a tile and keeps its Animator's open flag false only while that tile's
 * powerline is blocked by a gate.
 */
using UnityEngine;

public class Gate : MonoBehaviour {
    
    private Tile tile;

    public void Init(Tile tile) {
        this.tile = tile;
        transform.position = new Vector3(tile.GridX + 0.5f, tile.GridY + (84.0f / 180.0f), -1);
        // Sets the animator state at once, before the first frame.
        Update();
    }
    private void Update() {
        if(tile != null && tile.Powerline != null && tile.Powerline.IsBlockedByGate) {
            GetComponent<Animator>().SetBool("open", false);
        } else {
            GetComponent<Animator>().SetBool("open", true);
        }
    }
}
