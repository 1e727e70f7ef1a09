/*
 * Exercises the camera scripts and the small per-object behaviours, one short test per script.
 * Each test builds a scene through World, advances frames or seconds through Host, and then checks
 * positions, scales, colours, animator flags or destruction. X, Near, Rounded and AssertRotation
 * are shared helpers. They read an x position and compare floats, rects and z-rotations with a
 * tolerance, so values built up over many frames still match.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The cameras and the small behaviours: one short test a script.
public class HelperTests : GameTest
{
    static float X(Component c) => c.transform.position.x;
    /// <summary>
    /// Two floats count as equal within 0.001, so a position reached by summing per-frame steps
    /// still matches a round target such as 3 or 9.
    /// </summary>
    static bool Near(float a, float b) => System.Math.Abs(a - b) < 0.001f;

    // Cameras

    [Fact]
    public void CameraScriptKeepsTheCameraOverThePlayer()
    {
        World.Scene("Apartment");
        Camera cam = World.Camera(0, 1);
        cam.gameObject.AddComponent<CameraScript>();
        PlayerScript player = World.Add<PlayerScript>("Clam", 3, -2);
        Host.Step();
        // After one step the camera sits at the player's x. Its y of 0 differs from the starting y
        // of 1 given to World.Camera, so this script does not keep the camera's own height.
        Assert.Equal(new Vector3(3, 0, -10), cam.transform.position);
        player.transform.position = new Vector3(-5, -2, 0);
        Host.Step();
        Assert.Equal(new Vector3(-5, 0, -10), cam.transform.position);
    }

    /// <summary>
    /// Each row pairs a player x with the camera x expected under limits -2 and 8. At 3 the camera
    /// follows, at -5 it holds at the lower limit -2, and at 12 it holds at the upper limit 8. The
    /// camera's starting y of 1 is kept in every row.
    /// </summary>
    [Theory]
    [InlineData(3, 3)]
    [InlineData(-5, -2)]
    [InlineData(12, 8)]
    public void CameraScript1FollowsItsPlayerWithinItsLimits(float playerX, float cameraX)
    {
        World.Scene("Night Street");
        Camera cam = World.Camera(0, 1);
        GameObject player = World.Obj("Clam", playerX, -2);
        World.Set(cam.gameObject.AddComponent<CameraScript1>(), ("player", player), ("minLimit", -2f), ("maxLimit", 8f));
        Host.Step();
        Assert.Equal(new Vector3(cameraX, 1, -10), cam.transform.position);
    }

    [Fact]
    public void CameraScript2FollowsTheOutsideCubiclesPlayerOnlyInsideTheHall()
    {
        World.Scene("Outside Cubicles");
        Camera cam = World.Camera(2, 0);
        cam.gameObject.AddComponent<cameraScript2>();
        outsideCubiclesScript player = World.Add<outsideCubiclesScript>("Clam", 5, -2);
        Host.Step();
        // At 5 the player is inside the hall and the camera follows. At -1 and at 13 the camera
        // keeps its last x, while 11.9 is still followed, so the followed span reaches from at
        // least 5 to 11.9.
        Assert.Equal(5, X(cam));
        player.transform.position = new Vector3(-1, -2, 0);
        Host.Step();
        Assert.Equal(5, X(cam));
        player.transform.position = new Vector3(11.9f, -2, 0);
        Host.Step();
        Assert.Equal(11.9f, X(cam));
        player.transform.position = new Vector3(13, -2, 0);
        Host.Step();
        Assert.Equal(11.9f, X(cam));
    }

    [Fact]
    public void CameraScript3FollowsTheHallwayPlayerAsHeWalksWithinItsRange()
    {
        var s = Stage.Build("Bosses Hallway", typeof(bossesHallway), typeof(bossesHallwayManager), typeof(bossesHallwayInteractable));
        World.Set(s.cam.gameObject.AddComponent<CameraScript3>(), ("min", -1f), ("max", 4f));
        Component entrance = s.Thing("Entrance", 0, "EXAMINE", monologue: new[] { "+The boss's hallway." });
        World.Set(s.clam, ("EntranceDialogue", entrance.gameObject), ("Boss", s.Thing("Bobby", -6, "NPC").gameObject));
        // The entrance monologue starts by itself at scene start, so the test waits for its line
        // instead of clicking anything.
        Assert.True(Host.RunUntil(() => s.Line == "The boss's hallway.", 3));
        s.Skip();
        Host.Step();
        s.Skip(3);
        Assert.True(Host.RunUntil(() => Near(X(s.player.transform), 3), 2));
        Host.Step();
        // With the player at 3, inside the range -1 to 4, the camera matches him to three
        // decimals.
        Assert.Equal(3, X(s.cam), 3);
        s.Skip(9);
        Assert.True(Host.RunUntil(() => Near(X(s.player.transform), 9), 3));
        // At 9 the player is past the max of 4, and the camera ends between 3.9 and 4, held at or
        // just under the limit.
        Assert.InRange(X(s.cam), 3.9f, 4);
    }

    [Fact]
    public void FollowCameraEasesTheMainCameraToItsTarget()
    {
        World.Scene("Night Alley");
        Camera cam = World.Camera();
        GameObject target = World.Obj("Target", 8, -2);
        World.Set(World.Add<FollowCamera>("Follow"), ("target", target), ("damping", 0.5f));
        Host.Step();
        // The expected values halve the remaining gap each step: 0 to 4 after one step, 4 to 6
        // after the next. After 30 more steps the gap is too small to show at three decimals, so x
        // reads as 8.
        Assert.Equal(new Vector3(4, 0, -10), cam.transform.position);
        Host.Step();
        Assert.Equal(6, X(cam));
        Host.Step(30);
        Assert.Equal(8, X(cam), 3);
    }

    [Fact]
    public void CameraShakeWandersWithinItsRangeUntilDisabled()
    {
        World.Scene("End");
        Camera cam = World.Camera();
        // Across 600 steps every position must stay within ±0.3 on x and y and between -12 and -10
        // on z. More than 300 distinct positions must appear, so the camera keeps wandering rather
        // than settling.
        CameraShake shake = World.Set(cam.gameObject.AddComponent<CameraShake>(), ("step", 2f), ("range", 0.3f));
        var seen = new HashSet<Vector3>();
        for (int i = 0; i < 600; i++)
        {
            Host.Step();
            Vector3 p = cam.transform.position;
            Assert.InRange(p.x, -0.3f, 0.3f);
            Assert.InRange(p.y, -0.3f, 0.3f);
            Assert.InRange(p.z, -12f, -10f);
            seen.Add(p);
        }
        Assert.True(seen.Count > 300);
        shake.enable = false;
        Host.Step();
        // Once enable is cleared, a single step leaves the camera at (0, 0, -12).
        Assert.Equal(new Vector3(0, 0, -12), cam.transform.position);
    }

    [Fact]
    public void CameraShakeTimerShakesForItsTimeThenPutsTheCameraBack()
    {
        World.Scene("End");
        Camera cam = World.Camera(3, 1);
        Vector3 rest = cam.transform.position;
        CameraShakeTimer shaker = World.Add<CameraShakeTimer>("Clam");
        // One step runs before startShake so that the component's Start has been called first.
        Host.Step();
        shaker.startShake(1, 0.05f, true);
        Host.Step();
        Assert.NotEqual(rest, cam.transform.position);
        // The bound 0.0708 is just over 0.05 × √2 ≈ 0.0707, so it admits offsets of up to the 0.05
        // magnitude on both x and y at once.
        Assert.InRange(Vector3.Distance(rest, cam.transform.position), 0, 0.0708f);
        // A 5-second shake with false is replaced straight away by a 1-second one with true. At
        // 0.9 s the camera is still off rest, by 1.1 s it is exactly back, and it stays there a
        // further second, so the 5-second call leaves no lasting shake.
        shaker.startShake(5, 1, false);
        shaker.startShake(1, 0.15f, true);
        Host.Run(0.9f);
        Assert.NotEqual(rest, cam.transform.position);
        Assert.InRange(Vector3.Distance(rest, cam.transform.position), 0, 0.213f);
        Host.Run(0.2f);
        Assert.Equal(rest, cam.transform.position);
        Host.Run(1);
        Assert.Equal(rest, cam.transform.position);
    }

    [Fact]
    public void CameraAspectLetterboxesTo16By9AndKeepsDoingSoInEachScene()
    {
        Host.SetScreen(1920, 1200);
        Camera next = null;
        Host.AddScene("Office", () => { next = World.Camera(); next.depth = -1; });
        Host.AddScene("Bar", () => next = World.Camera());
        World.Scene("Main Menu");
        Camera cam = World.Camera();
        cam.depth = -1;
        World.Add<CameraAspect>("Aspect");
        Host.Step();
        // At 1920×1200, a 16:9 picture as wide as the screen is 1080 high. 1080 / 1200 gives a
        // height of 0.9, and the 0.1 left over is split into 0.05 bars top and bottom.
        Assert.Equal((0f, 0.05f, 1f, 0.9f), Rounded(cam.rect));
        // At 2560×1080 the 16:9 width for full height is 1920, and 1920 / 2560 = 0.75. That leaves
        // 0.125 bars on each side, which must also appear on the camera of the next loaded scene.
        Host.SetScreen(2560, 1080);
        World.Add<LevelManager>("Level Manager").LoadScene("Office");
        Host.Step();
        Assert.Equal((0.125f, 0f, 0.75f, 1f), Rounded(next.rect));
        // A scene whose camera keeps depth 0: the main camera is letterboxed.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Bar");
        Host.Step();
        Assert.Equal((0.125f, 0f, 0.75f, 1f), Rounded(next.rect));
    }

    /// <summary>
    /// Rounds each rect component to four places, so ratios such as 0.05 and 0.125 computed in
    /// floats compare as exact tuples.
    /// </summary>
    static (float, float, float, float) Rounded(Rect r) =>
        ((float)System.Math.Round(r.x, 4), (float)System.Math.Round(r.y, 4), (float)System.Math.Round(r.width, 4), (float)System.Math.Round(r.height, 4));

    [Fact]
    public void ZoomInZoomsOnTheNpcOnceClamStandsStillAndOutWhenHeMoves()
    {
        World.Scene("Cafe");
        Camera cam = World.Camera();
        GameObject clam = World.Obj("Clam", 0, -2);
        World.Speaker("Waiter", 4, -2, "NPC");
        ZoomIn zoom = World.Set(cam.gameObject.AddComponent<ZoomIn>(), ("clam", clam));
        Host.Step();
        Host.Click(new Vector3(4, -2, 0), 1);
        // Clam moves 0.05 per step for 20 steps, ending at x 1. The size stays 5 throughout, so no
        // zoom starts while he is moving.
        for (int i = 0; i < 20; i++)
        {
            clam.transform.position += new Vector3(0.05f, 0, 0);
            Host.Step();
        }
        Assert.Equal(5, cam.orthographicSize);
        Host.Run(1);
        // After a second of standing still the size is close to 4.5. The camera x is 2.5, halfway
        // between Clam at 1 and the waiter at 4.
        Assert.InRange(cam.orthographicSize, 4.5f, 4.502f);
        Assert.Equal(2.5f, X(cam), 3);
        // Moving Clam by -1 ends the zoom, clears the zoom flag and brings the size back to 5.
        clam.transform.position += new Vector3(-1, 0, 0);
        Host.Run(1);
        Assert.False(zoom.zoom);
        Assert.Equal(5, cam.orthographicSize);
        Host.Click(new Vector3(4, -2, 0), 1);
        // A click on open ground at (0, -3) after clicking the waiter leaves no zoom, even after a
        // full second of standing still.
        Host.Click(new Vector3(0, -3, 0));
        Host.Run(1);
        Assert.False(zoom.zoom);
        Assert.Equal(5, cam.orthographicSize);
    }

    // Small behaviours

    [Fact]
    public void LayerScriptSetsDepthAndScaleFromHeightAndFlipsByDirection()
    {
        World.Scene("Bar");
        LayerScript left = World.Add<LayerScript>("Patron", 2, -2);
        LayerScript right = World.Set(World.Add<LayerScript>("Other Patron", 5, 1), ("direction", 1));
        Host.Step(2);
        // The patron at y -2 gets z 3 and the one at y 1 gets z 6, both fitting z = y + 5. The
        // first patron's scale is 1.25.
        Assert.Equal(new Vector3(2, -2, 3), left.transform.position);
        Assert.Equal(new Vector3(1.25f, 1.25f, 1), left.transform.localScale);
        Assert.Equal(6, right.transform.position.z);
        // Setting direction to 1 mirrors the second patron by making its x scale -1.
        Assert.Equal(new Vector3(-1, 1, 1), right.transform.localScale);
    }

    [Fact]
    public void EyeScriptTurnsTheEyeTowardItsTarget()
    {
        World.Scene("Trap Room");
        GameObject target = World.Obj("Clam", 3, 0);
        EyeScript eye = World.Set(World.Add<EyeScript>("Eye"), ("objectToTrack", target));
        Host.Step();
        // A target at (3, 0) gives a 90° turn about z, and one at (0, 5) gives 180°.
        AssertRotation(Quaternion.Euler(0, 0, 90), eye.transform.rotation);
        target.transform.position = new Vector3(0, 5, 0);
        Host.Step();
        AssertRotation(Quaternion.Euler(0, 0, 180), eye.transform.rotation);
    }

    /// <summary>
    /// Compares only the z and w components to four decimals; these carry all of a rotation about
    /// the z axis, whose x and y are 0.
    /// </summary>
    static void AssertRotation(Quaternion expected, Quaternion actual)
    {
        Assert.Equal(expected.z, actual.z, 4);
        Assert.Equal(expected.w, actual.w, 4);
    }

    [Fact]
    public void FingerScriptHidesTheFingerWhileTheGuyThinks()
    {
        World.Scene("Restaurant");
        Animator guy = World.Add<Animator>("Guy");
        SpriteRenderer finger = World.Add<SpriteRenderer>("Finger");
        World.Set(finger.gameObject.AddComponent<FingerScript>(), ("guy", guy.gameObject));
        guy.SetBool("Thinking", true);
        Host.Step();
        // The finger's renderer follows the guy's Thinking flag inversely, one step after the flag
        // changes.
        Assert.False(finger.enabled);
        guy.SetBool("Thinking", false);
        Host.Step();
        Assert.True(finger.enabled);
    }

    [Fact]
    public void LampScriptMovesAgainstTheCamera()
    {
        World.Scene("Night Street");
        Camera cam = World.Camera(5, 0);
        LampScript lamp = World.Set(World.Add<LampScript>("Lamp", 0, 3), ("cam", cam));
        Host.Step();
        // With the camera at x 5, the lamp that started at (0, 3) is expected at x 2 after one
        // step, with its y unchanged.
        Assert.Equal(new Vector3(2, 3, 0), lamp.transform.position);
    }

    [Fact]
    public void CopyAlphaGivesTheImageSixTenthsOfTheTextsAlpha()
    {
        World.Scene("Act 1");
        Text text = World.Text("Card");
        text.color = new Color(1, 1, 1, 0.5f);
        Image back = World.Add<Image>("Back");
        back.color = new Color(0.2f, 0.3f, 0.4f, 1);
        World.Set(back.gameObject.AddComponent<copyAlpha>(), ("txt", text));
        Host.Step();
        // The new alpha is 0.6 × 0.5 = 0.3, and the image's own RGB values are left as they were.
        Assert.Equal(new Color(0.2f, 0.3f, 0.4f, 0.3f), back.color);
    }

    [Fact]
    public void TextBackgroundSitsUnderTheDialogueTextAndFitsItsSize()
    {
        World.Scene("Office");
        GameObject box = World.Obj("Dialogue Box");
        Text text = World.Text("DialogueText", "Hello", box);
        text.transform.position = new Vector3(300, 200, 0);
        Image back = World.Obj("Background", parent: box).AddComponent<Image>();
        back.gameObject.AddComponent<TextBackground>();
        Host.Step();
        Assert.Equal(text.transform.position, back.transform.position);
        // For one line the background scale is 35/2000 wide and 16.8/182 high.
        Assert.Equal(35f / 2000, back.transform.localScale.x, 5);
        Assert.Equal(16.8f / 182, back.transform.localScale.y, 5);
        text.text = new string('a', 400) + "\nb";
        Host.Step();
        Assert.Equal(1.01f, back.transform.localScale.x, 5);
        Assert.Equal(33.6f / 182, back.transform.localScale.y, 5);
    }

    [Fact]
    public void CarDrivesLeftAndIsGoneOffTheStreet()
    {
        World.Scene("Outside Club");
        CarScript car = World.Add<CarScript>("Car", 0, -0.36f);
        Host.Run(1);
        // After one second x is about -13, checked to one decimal.
        Assert.Equal(-13, X(car), 1);
        Host.Run(1.4f);
        // By 2.4 s the car is destroyed, which Unity's overloaded == reports as equal to null.
        Assert.True(car == null);
    }

    [Fact]
    public void AcidBubblesRiseAtTheGivenSpotsEveryHalfToOneSecond()
    {
        World.Scene("Trap Room");
        GameObject[] spots = Enumerable.Range(0, 12).Select(i => World.Obj("Spot" + i, i - 6, -3)).ToArray();
        GameObject bubble = World.Obj("Acid Bubble");
        bubble.AddComponent<SpriteRenderer>();
        // Twelve spots run from x -6 to 5 at y -3. Every bubble made must sit exactly on one of
        // them and be parented to the vat.
        AcidBubbles vat = World.Set(World.Add<AcidBubbles>("Vat"), ("acidBubble", Host.Asset(bubble)), ("positions", spots));
        Host.Run(5);
        SpriteRenderer[] made = Object.FindObjectsOfType<SpriteRenderer>();
        // Five seconds at one bubble per 0.5–1 s gives 5 to 10 intervals. The allowed 6 to 11 is
        // one more at each end.
        Assert.InRange(made.Length, 6, 11);
        Assert.All(made, b => Assert.Equal(vat.transform, b.transform.parent));
        Assert.All(made, b => Assert.Contains(spots, s => s.transform.position == b.transform.position));
    }

    [Fact]
    public void BubblesRiseFromTheBottomAndAreGoneAtTheTop()
    {
        World.Scene("Trap Room");
        GameObject prefab = World.Obj("Bubble");
        prefab.AddComponent<SpriteRenderer>();
        World.Set(World.Add<Bubble>("Bubbles"), ("prefab", Host.Asset(prefab)));
        Host.Step();
        Transform first = Assert.Single(Object.FindObjectsOfType<SpriteRenderer>()).transform;
        // After one step the first bubble has risen 10/60 above the bottom edge at -5.5, and its
        // random scale lies between 0.2 and 0.7.
        Assert.Equal(-5.5f + 10f / 60, first.position.y, 4);
        Assert.InRange(first.localScale.x, 0.2f, 0.7f);
        Host.Run(3);
        SpriteRenderer[] up = Object.FindObjectsOfType<SpriteRenderer>();
        Assert.InRange(up.Length, 4, 7);
        Assert.All(up, b => Assert.InRange(b.transform.position.y, -5.5f, 5.5f));
        Assert.All(up, b => Assert.InRange(b.transform.position.x, -8.88f, 8.88f));
        // Crossing the 11 units from -5.5 to 5.5 at that rate takes about 1.1 s, so after three
        // more seconds the first bubble is destroyed. Its survivors all lie inside the ±5.5 by
        // ±8.88 area.
        Assert.True(first == null);
    }

    [Fact]
    public void SingleBubbleSwaysSidewaysOnly()
    {
        World.Scene("Trap Room");
        SingleBubble b = World.Add<SingleBubble>("Bubble", 2, 1);
        float min = 2, max = 2;
        for (int i = 0; i < 600; i++)
        {
            Host.Step();
            min = System.Math.Min(min, X(b));
            max = System.Math.Max(max, X(b));
            // Across 600 steps y must stay exactly 1 while x spreads by more than 0.05, never
            // straying more than about 1 from its start at 2.
            Assert.Equal(1, b.transform.position.y);
        }
        Assert.True(max - min > 0.05f);
        Assert.InRange(min, 0.99f, 3);
        Assert.InRange(max, 1, 3.01f);
    }

    [Fact]
    public void LindseyWavesForOneFrame()
    {
        World.Scene("Box Alley");
        Animator anim = World.Add<Animator>("Lindsey");
        LindseyHands hands = anim.gameObject.AddComponent<LindseyHands>();
        Host.Step();
        hands.Wave();
        Assert.True(anim.GetBool("Wave"));
        Host.Step();
        // Wave sets the flag immediately and the next step clears it, so it is up for exactly one
        // frame.
        Assert.False(anim.GetBool("Wave"));
    }

    [Fact]
    public void TheDancersStopWhileTheClamSaysThePlaceIsPacked()
    {
        var s = Stage.Build("Theatre", typeof(TheatreClam), typeof(TheatreManager), typeof(TheatreInteractable));
        Component crowd = s.Thing("Crowd", -4, "EXAMINE", monologue: new[] { "+And the place is packed! Like sardines in a can!", "+Sorry." });
        World.Set(s.clam, ("crowd", crowd.gameObject));
        Animator dancer = World.Add<Animator>("Dancer");
        dancer.gameObject.AddComponent<stopAnimating>();
        // A 60-second clip is playing so the test can see the music pause and resume around the
        // crowd lines.
        s.music.GetComponent<AudioSource>().clip = World.Clip("show", 60);
        s.music.GetComponent<AudioSource>().Play();
        Host.Step();
        s.RightClick(crowd.gameObject);
        Assert.True(Host.RunUntil(() => s.Line == "And the place is packed! Like sardines in a can!", 6));
        // While the packed line is on screen the dancers still dance. Skipping it sets StopDancing
        // and stops the music, and skipping "Sorry." clears both again.
        Assert.False(dancer.GetBool("StopDancing"));
        s.Skip();
        Assert.True(dancer.GetBool("StopDancing"));
        Assert.False(s.music.GetComponent<AudioSource>().isPlaying);
        Assert.True(Host.RunUntil(() => s.Line == "Sorry.", 2));
        s.Skip();
        Assert.False(dancer.GetBool("StopDancing"));
        Assert.True(s.music.GetComponent<AudioSource>().isPlaying);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void LighterFluidPickupIsGoneOnceTheFluidIsHeld(bool held)
    {
        World.Scene("Bar");
        GameObject fluid = World.Item("Lighter Fluid", "Flammable.");
        Inventory inv = World.Add<Inventory>("Inventory", tag: "Inventory");
        // SaveItemList lists the fluid in both rows, so only Items decides whether it counts as
        // held. After one step the pickup is destroyed exactly when it is held.
        inv.Items = held ? new List<GameObject> { fluid } : new List<GameObject>();
        inv.SaveItemList = new List<GameObject> { fluid };
        LighterFluid pickup = World.Set(World.Add<LighterFluid>("Lighter Fluid on bar", tag: "ITEM"), ("item", fluid));
        Host.Step();
        Assert.Equal(held, pickup == null);
    }
}
