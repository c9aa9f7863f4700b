/*
 * Draws world-anchored IMGUI overlays: shields over units that held the defend buff when Init ran,
 * health bars over visible units, and terramorph markers on tiles while sanctify is being
 * targeted. DrawAtPos projects a world point through the main camera and skips points behind it,
 * off screen, or over the unit, castle or minimap views. It then flips y into GUI coordinates and
 * passes the point to a draw callback. While a splash is up, only black boxes over the castle and
 * minimap views are drawn.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class WorldGUI : MonoBehaviour {

    public List<Unit> defenders;
    public Texture2D defTx;

    public LineRenderer box;

    /// <summary>
    /// defenders is a snapshot taken here, so units gaining or losing defend later appear only
    /// after Init runs again.
    /// </summary>
    public void Init() {
        defTx = (Texture2D)Resources.Load("Textures/shield2");
        defenders = new List<Unit>();
        foreach (Unit u in GameCtrl.me.units.units) {
            if (Abilities.hasBuff(u.buffs, Spells.defend, -1)) {
                defenders.Add(u);
            }
        }

        GameObject boxObj = new GameObject("box");
        boxObj.transform.parent = transform;
    }

    void OnGUI() {
        if (GameCtrl.me.loading) {
            return;
        }

        GUI.depth = 5;

        if (GameCtrl.me.splashup) {
            GUI.color = Color.black;
            Rect r = GameCtrl.me.castleCam.camera.pixelRect;
            // pixelRect's origin is bottom-left while GUI's is top-left, so y becomes
            // Screen.height - height - y. For example, a 200-high rect at y 0 on a 1080 screen
            // draws at 880.
            r.y = Screen.height - r.height - r.y;
            GUI.DrawTexture(r, (Texture2D)Resources.Load("Textures/whitepixel"));
            r = GameCtrl.me.minimap.camera.pixelRect;
            r.y = Screen.height - r.height - r.y;
            GUI.DrawTexture(r, (Texture2D)Resources.Load("Textures/whitepixel"));
            return;
        }

        foreach (Unit u in defenders) {
            if (u.visible) {
                DrawAtPos(u.transform.position + 0.5f * Vector3.up + u.bias, 128, 128, drawDefend);
            }
        }
        foreach (Unit u in GameCtrl.me.units.units) {
            if (GameProperties.showHealthBars && u.visible) {
                DrawAtPos(u.transform.position + 0.2f * Vector3.up + u.bias, 128, 10, p => drawHP(u, p));
            }
        }

        //draws icon over tiles
        if (GameCtrl.me.selector.mode == SelectionMode.TARGET && GameCtrl.me.selector.requestSpell == Spells.sanctify) {
            foreach (Point p in Point.HexLoop()) {
                Tile t = p.index(GameCtrl.me.map.tilearray);
                foreach (Buff b in t.buffs) {
                    if (b.spell == Spells.terramorph) {
                        DrawAtPos(GameCtrl.me.map.HexPosition3D(p, true) + 1.5f * Vector3.up, 32, 32, drawTerramorph);
                    }
                }
            }
        }
    }

    private void drawDefend(Vector3 p) {
        // Size shrinks with depth as 256/p.z, capped at 256, e.g. 16 px at depth 16.
        float size = Mathf.Min(256, 256 / p.z);
        GUI.DrawTexture(new Rect(p.x - size / 2, p.y - size / 2, size, size), defTx);
    }

    private void drawTerramorph(Vector3 p) {
        float size = Mathf.Min(64, 256 / p.z);
        GUI.DrawTexture(new Rect(p.x - size / 2, p.y - size / 2, size, size), (Texture2D)Resources.Load("Textures/AbilityIcons/" + Abilities.name(Spells.terramorph)));
    }

    private void drawHP(Unit u, Vector3 p) {
        u.healthBar.SetProgress(u.curHealth, u.health, false);
        // Width is 400/p.z clamped to 30..256, e.g. 40 at depth 10. Subtracting half the size
        // centres the bar on the point.
        u.healthBar.size = new Vector2(Mathf.Min(256, Mathf.Max(30, 400 / p.z)), 6);
        u.healthBar.pos = new Vector2(p.x, p.y) - u.healthBar.size / 2;
        u.healthBar.color = u.player == GameCtrl.me.activePlayer ? new Color(17f / 255, 195f / 255, 17f / 255) : new Color(195f / 255, 17f / 255, 17f / 255);
        u.healthBar.DrawBar();
    }

    private void DrawAtPos(Vector3 pos, int extraSX, int extraSY, Action<Vector3> drawCode) {
        Vector3 p = GameCtrl.me.cam.camera.WorldToScreenPoint(pos);
        int sx = Screen.width, sy = Screen.height;
        // The on-screen test is widened by the overlay's size so partly visible overlays still
        // draw.
        if (p.z > GameCtrl.me.cam.camera.nearClipPlane && p.x > -extraSX && p.x < sx + extraSX && p.y > -extraSY && p.y < sy + extraSY) {
            Camera[] hud = new Camera[] { GameCtrl.me.unitCam.camera, GameCtrl.me.castleCam.camera, GameCtrl.me.minimap.camera };
            foreach (Camera camera in hud) {
                // The same margin is applied around each HUD camera rect. Both rect and point are
                // bottom-left screen pixels, so this test runs before y is flipped.
                if (camera.pixelRect.x - extraSX < p.x && camera.pixelRect.y - extraSY < p.y && camera.pixelRect.xMax + extraSX > p.x && camera.pixelRect.yMax + extraSY > p.y) {
                    return; //Don't draw HUD areas
                }
            }
            p.y = sy - p.y;
            drawCode(p);
        }
    }
}
