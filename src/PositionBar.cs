/*
 * Draws a HUD bar showing how far each runner is from the architect, with one icon per player, a
 * tinted cube over the danger stretch and optional labels. Start builds it all once through
 * DrawBar, which creates icons through the two AddRep overloads, and Update then moves the
 * existing icons every frame through UpdateBar. Icons are kept in playersReps, and callers fetch
 * the icon they just created as the list's last element, so AddRep must append. A position comes
 * from dividing a distance by totalRepresentedLength and passing the fraction to the SlideBar
 * helpers.
 */
using UnityEngine;
using System.Collections.Generic;

public class PositionBar : SlideBar
{

    public Material warningMarkerMaterial;
    /// <summary>
    /// Filled only by the AddRep overloads; DrawBar and UpdateBar walk it to place icons.
    /// </summary>
    public List<PlayerRepresentationButton> playersReps = new List<PlayerRepresentationButton>();
    public float zRepOffset = -.5f;
    /// <summary>
    /// Distance covered by the whole bar; distances are divided by it, so 600 becomes 0.5.
    /// </summary>
    float totalRepresentedLength = 1200f;
    /// <summary>
    /// Distance value where the warning marker ends; the marker covers the bar from minPosition up
    /// to this value's bar position.
    /// </summary>
    public float dangerZone = 1000f;
    public Vector3 archiRepAdjust = Vector3.zero;
    public Vector3 archiIconScale = Vector3.one * 3f;
    /// <summary>
    /// Width-to-height ratio for the runner icon, so a 2.5-high icon is about 1.47 wide.
    /// </summary>
    const float runnerIconRatio = .5889f;
    public Vector3 runnerIconScale = new Vector3(2.5f * runnerIconRatio, 2.5f, 1f);


    public override void Start()
    {
        base.Start();

        DrawBar();
    }

    void Update()
    {
        UpdateBar();
    }

    /// <summary>
    /// Label objects created by AddRep(Player) are collected here.
    /// </summary>
    List<GameObject> labels = new List<GameObject>();
    public void DrawBar()
    {

        // Setup runs before the range is set and positions are read, so minPosition and
        // maxPosition are ready for the marker below.
        base.Setup();

        // The range is set reversed, with totalRepresentedLength as minValue and 0 as maxValue,
        // before any GetBarPositionFromValue call uses it.
        maxValue = 0;
        minValue = totalRepresentedLength;

        // The marker's far edge is the bar position of dangerZone, moved a third of a unit against
        // the bar's forward axis.
        Vector3 minW = GetBarPositionFromValue(dangerZone) - transform.forward / 3f;

        // The width is the x distance from the bar's start to that edge; the cube is centred
        // halfway along it and scaled to this width in x, so it spans that stretch.
        float warningWidth = minW.x - minPosition.x;
        GameObject warningMarker = GameObject.CreatePrimitive(PrimitiveType.Cube);
        warningMarker.transform.parent = transform;
        warningMarker.transform.localPosition = minPosition + transform.right * (warningWidth / 2) - transform.forward / 3f;
        warningMarker.transform.localEulerAngles = Vector3.up * 180;
        warningMarker.name = "WarningMarker";

        if (warningMarkerMaterial != null)
            warningMarker.renderer.material = warningMarkerMaterial;

        // The tint is set after any assigned material, so it applies on top of that material.
        warningMarker.renderer.material.color = Color.Lerp(Color.yellow, Color.red, .8f);
        warningMarker.transform.localScale = new Vector3(warningWidth, barThickness * 1.2f, 1f);

        // In a networked game every connected player gets an icon; otherwise icons come from
        // GameController's local state.
        switch (!MultiplayerController.SinglePlayer)
        {
            case true:
                foreach (NetworkPlayer player in MultiplayerController.connectedPlayers.Keys)
                {
                    Player p = MultiplayerController.connectedPlayers[player];
                    // Labels lean by the local player's role, not by the represented player's; the
                    // new icon is read back as the list's last entry.
                    AddRep(p, GameController.PlayerType == PLAYER_TYPE.RUNNER);
                    PlayerRepresentationButton rep = playersReps[playersReps.Count - 1];

                    rep.gameObject.transform.localScale = rep.isRunner ? runnerIconScale : archiIconScale;
                }

                break;

            case false:

                // Fraction of the bar for the current runner-to-architect distance, e.g. 300 of
                // 1200 gives 0.25.
                float pos = GameController.RunnerToArchitectDistance / totalRepresentedLength;

                Vector3 posV = GetPositionFromPercent(pos) - transform.forward;

                if (GameController.PlayerType == PLAYER_TYPE.RUNNER)
                {
                    AddRep(GameController.MyPlayer);
                    PlayerRepresentationButton myRep = playersReps[playersReps.Count - 1];
                    myRep.gameObject.transform.localPosition = posV;
                    myRep.gameObject.transform.localScale = myRep.isRunner ? runnerIconScale : archiIconScale;
                }

                if (GameController.TheArchitect != null)
                {
                    // Architect icon without a Player and without a label; AddRep makes its cube
                    // the maxCap.
                    AddRep(false, false);
                    PlayerRepresentationButton archiRep = playersReps[playersReps.Count - 1];
                    // Placed half an icon width past the bar's maximum end.
                    archiRep.gameObject.transform.localPosition = maxPosition + transform.right * archiIconScale.x / 2f - transform.forward;
                    archiRep.gameObject.transform.localScale = archiRep.isRunner ? runnerIconScale : archiIconScale;
                }
                break;
        }

        bool runnerGUI = GameController.PlayerType == PLAYER_TYPE.RUNNER;
        // Each AI of type RUNNER is renamed "AI" before AddRep, so its label shows that name.
        if (GameController.AIPlayers.Count > 0) {

            foreach(Player p in GameController.AIRunners.Values) {
                if (p.type == PLAYER_TYPE.RUNNER) {
                    p.name = "AI";
                    AddRep(p, runnerGUI);
                    PlayerRepresentationButton rep = playersReps[playersReps.Count - 1];
                    rep.gameObject.transform.localPosition = GetBarPositionFromValue(p.AverageRunnerDist) - transform.forward;
                    rep.gameObject.transform.localScale = runnerIconScale;
                }
            }
        }

        // This pass sets the final position of every icon and replaces the positions set above:
        // runners by their distance, the architect pinned near maxPosition.
        foreach (PlayerRepresentationButton prb in playersReps)
        {
            if (prb.isRunner)
            {
                float pos = 0f;
                Vector3 posV = Vector3.zero;
                // An icon without a Player, as made by AddRep(bool), follows
                // GameController.RunnerToArchitectDistance instead.
                if (prb.player != null)
                    pos = prb.player.AverageRunnerDist / totalRepresentedLength;
                else
                    pos = GameController.RunnerToArchitectDistance / totalRepresentedLength;
                // The fraction is inverted, so a runner 300 of 1200 away is placed at 0.75 of the
                // bar, and a distance of 0 gives 1.
                posV = GetPositionFromPercent(1 - pos);
                // The z offset is added along world forward, not along the bar's own forward.
                posV += Vector3.forward * zRepOffset;

                prb.transform.localPosition = posV;
            }
            else
            {
                prb.transform.localPosition = maxPosition + transform.forward * zRepOffset + archiRepAdjust;
            }
        }
    }

    /// <summary>
    /// Called every frame from Update; it repeats DrawBar's final placement on the existing icons
    /// without creating any, and places runners without zRepOffset.
    /// </summary>
    public void UpdateBar()
    {
        foreach (PlayerRepresentationButton prb in playersReps)
        {
            if (prb.isRunner)
            {
                float pos = 0f;
                Vector3 posV = Vector3.zero;
                if (prb.player != null)
                    pos = prb.player.AverageRunnerDist / totalRepresentedLength;
                else
                    pos = GameController.RunnerToArchitectDistance / totalRepresentedLength;
                posV = GetPositionFromPercent(1 - pos);
                prb.transform.localPosition = posV;
            }
            else
            {
                prb.transform.localPosition = maxPosition + transform.forward * zRepOffset + archiRepAdjust;
            }
        }
    }

    /// <summary>
    /// Builds one icon for a Player: a label cloned from HUDScreen.GenericText when the HUD and
    /// that text exist, and a cube made into a PlayerRepresentationButton with the runner or
    /// architect texture. HUDScreen.me is read for the texture even when the label is skipped, so
    /// it must be set. The cube is parented to the bar with zero local rotation, and the button is
    /// appended to playersReps.
    /// </summary>
    public void AddRep(Player p, bool runnerGUI = true)
    {
        TextMesh labelMesh = null;

        if (HUDScreen.me != null && HUDScreen.GenericText != null)
        {
            labelMesh = (TextMesh)Instantiate(HUDScreen.GenericText);
            labelMesh.gameObject.layer = LayerNames.PERSP_HUD_LAYER_NUM;
            labelMesh.alignment = TextAlignment.Left;
            // Labels lean +45 degrees on a runner's HUD and -45 on an architect's.
            labelMesh.transform.Rotate(Vector3.forward * (runnerGUI ? 45 : -45));
            labelMesh.text = HUDScreen.NameTruncate(p.name);
            labelMesh.transform.localScale *= .25f;
            labels.Add(labelMesh.gameObject);
        }

        GameObject prb = GameObject.CreatePrimitive(PrimitiveType.Cube);
        prb.layer = LayerNames.PERSP_HUD_LAYER_NUM;
        prb.name = "PlayerRepresentation";
        PlayerRepresentationButton buttonPlayerRepresentation = null;
        switch (p.type)
        {
            case PLAYER_TYPE.ARCHITECT:
                buttonPlayerRepresentation = PlayerRepresentationButton.CreateRep(prb, labelMesh, HUDScreen.me.architectTexture, p, runnerGUI);
                // The architect's cube becomes the bar's maxCap.
                maxCap = prb;
                break;
            case PLAYER_TYPE.RUNNER:
                buttonPlayerRepresentation = PlayerRepresentationButton.CreateRep(prb, labelMesh, HUDScreen.me.runnerTexture, p, runnerGUI);
                break;
        }

        prb.transform.parent = base.gameObject.transform;
        prb.transform.localEulerAngles = Vector3.zero;

        playersReps.Add(buttonPlayerRepresentation);
    }



    /// <summary>
    /// Works like the Player overload but takes only a role flag: it creates no label, adds a
    /// BoxCollider, and again makes the architect's cube the maxCap.
    /// </summary>
    public void AddRep(bool runner, bool runnerGUI = true)
    {
        TextMesh labelMesh = null;

        GameObject prb = GameObject.CreatePrimitive(PrimitiveType.Cube);
        prb.layer = LayerNames.PERSP_HUD_LAYER_NUM;
        prb.AddComponent<BoxCollider>();

        prb.name = "PlayerRepresentation";

        PlayerRepresentationButton playerButton = null;
        if (runner)
        {
            playerButton = PlayerRepresentationButton.CreateRep(prb, labelMesh, HUDScreen.me.runnerTexture, runner, runnerGUI);
        }
        else
        {
            maxCap = prb;
            playerButton = PlayerRepresentationButton.CreateRep(prb, labelMesh, HUDScreen.me.architectTexture, runner, runnerGUI);
        }

        prb.transform.parent = base.transform;
        prb.transform.localEulerAngles = Vector3.zero;

        playersReps.Add(playerButton);
    }
}
