/*
 * Checks the camera rig while a level plays: following the player inside a region, blending to new
 * targets, choosing a pixel-perfect size for the screen height, the start-up setup of the layered
 * pixelated cameras and colour presets, screen shake with rumble, and objects that track the
 * camera. Regions and helper objects are built inactive, configured, then activated so their
 * start-up code sees the configuration. Expected positions are compared with Near, optionally
 * within a tolerance.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CameraTests : LevelObjectTest
{
    static Vector3 V(float x, float y, float z = 0f) => new Vector3(x, y, z);

    /// <summary>
    /// Activates a 4000x2000 region through a SetCameraRegion object, which switches itself off
    /// once applied and makes the box the level's camera bounds; returns the main camera mover.
    /// </summary>
    CameraMovement BigRegion(float shift = 0f, float lerp = 100f)
    {
        GameObject box = Off("Region", typeof(BoxCollider2D));
        box.GetComponent<BoxCollider2D>().size = new Vector2(4000f, 2000f);
        GameObject go = Off("SetRegion", typeof(SetCameraRegion));
        go.GetComponent<SetCameraRegion>().With(r => { r.NewCameraBoundingBox = box.GetComponent<BoxCollider2D>(); r.NewCameraShift = shift; r.NewCameraRegionLerpSpeed = lerp; });
        Activate(box);
        Activate(go);
        Assert.False(go.activeSelf);
        Assert.Same(box.GetComponent<BoxCollider2D>(), Level.CameraBoundingBox);
        return Main.Get().MainCamera;
    }

    [Fact]
    public void CameraTrailsThePlayerPastItsDeadZoneWithinTheRegion()
    {
        Play();
        Transform player = Player.Get().transform, cam = Camera.main.transform;
        Assert.False(Main.Get().MainCamera.ExactPosition);
        Near(V(0f, 0f, -100f), cam.position);
        CameraMovement camera = BigRegion(12f, 1f);
        // Right after the switch the region's bottom-left corner is 2 % of the way from (-200,
        // -100) toward (-2000, -1000), since the lerp speed passed in is 1.
        Near(V(-200f, -100f) + V(-1800f, -900f) * 0.02f, camera.BottomLeftRect);
        // Raising the lerp speed lets the region finish moving within the following 100 frames.
        camera.CameraRegionLerpSpeed = 100f;
        Frames(100);
        Near(V(0f, 0f, -100f), cam.position, 0.05f);
        player.position = V(15f, 20f);
        Frames(2);
        // A player at (15, 20) moves the camera only to (0, 2), so most of that offset lies inside
        // the dead zone.
        Near(V(0f, 2f, -100f), cam.position, 0.05f);
        player.position = V(500f, -300f);
        Frames(2);
        Near(V(480f, -258f, -100f), cam.position, 0.05f);
        player.position = V(1900f, -1000f);
        Frames(2);
        // At (1900, -1000) the camera stops at the region edge less half the 640x360 view: 2000 -
        // 320 = 1680 and -1000 + 180 = -820.
        Near(V(2000f - 320f, -1000f + 180f, -100f), cam.position, 0.05f);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void NewTargetsBlendInOverTheirTimeOrSnapWithExactPosition()
    {
        Play();
        CameraMovement camera = BigRegion();
        GameObject lamp = Off("Lamp"), door = Off("Door");
        lamp.transform.position = V(100f, 50f);
        door.transform.position = V(-200f, 0f);
        Frames(10);
        // A one-second blend: 25 frames in the camera is about halfway to the lamp, 55 frames in
        // it has arrived.
        camera.SetObjectToFollow(lamp, 1f);
        Frames(25);
        Near(V(50f, 25f, -100f), Camera.main.transform.position, 1f);
        Frames(30);
        Near(V(100f, 50f, -100f), Camera.main.transform.position);
        // With ExactPosition on, a new target is reached in a single frame despite the blend time.
        camera.ExactPosition = true;
        camera.SetObjectToFollow(door, 1f);
        Frames(1);
        Near(V(-200f, 0f, -100f), Camera.main.transform.position);
        camera.SetObjectToFollow(lamp, 0f);
        // A zero blend time must also land on the target, here checked after Escape is pressed.
        Press(KeyCode.Escape, 5);
        Near(V(100f, 50f, -100f), Camera.main.transform.position);
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// The pixel scale is the largest whole multiple of 360 rows that fits, with 1 as the floor:
    /// 1080 gives scale 3 and size 1080 / 6 = 180, 900 gives scale 2 and 225, 300 gives scale 1 and
    /// 150.
    /// </summary>
    [Theory]
    [InlineData(1080, 180f)]
    [InlineData(900, 225f)]
    [InlineData(300, 150f)]
    public void PixelSizeIsTheLargestWholeScaleOfThreeHundredSixtyRows(int height, float size)
    {
        Play();
        CameraMovement camera = Main.Get().MainCamera;
        Screen.SetResolution(height * 16 / 9, height, FullScreenMode.Windowed);
        camera.FindBestCameraSize();
        Assert.Equal(size, camera.defaultCamSize, 0.001f);
        // pixelPerfectSize is world units per screen pixel, for example 360 / 1080 = 1/3 at 1080
        // rows.
        Assert.Equal(size * 2f / height, camera.pixelPerfectSize, 0.0001f);
        Near(new Vector2(size * 2f * Camera.main.aspect, size * 2f), camera.NativeResolution);
        // Resolution is set back so later tests start from 1920x1080.
        Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void LevelStartSetsUpTheCamerasPixelatedLayersAndPresets()
    {
        // Colour components are added before the level starts so its start-up can assign the front
        // and middle presets to them.
        Play(_ =>
        {
            Camera.main.gameObject.AddComponent<CameraShaderColoring>();
            Camera.main.GetComponent<CameraMovement>().CameraMiddle.gameObject.AddComponent<CameraShaderColoring>();
        });
        CameraMovement camera = Main.Get().MainCamera;
        Assert.Equal(180f, Camera.main.orthographicSize);
        Assert.Equal(180f, camera.CameraFront.orthographicSize);
        // The 3D back camera's field of view spans twice the angle whose tangent is 180 / 2000,
        // matching the orthographic half-height of 180 at a distance of 2000.
        Assert.Equal(Mathf.Atan2(180f, 2000f) * Mathf.Rad2Deg * 2f, camera.CameraBack3d.fieldOfView, 0.01f);
        Assert.Equal(640, camera.PixelBoy3d.h);
        Assert.Equal(3f, Main.Get().BubbleCanvas.scaleFactor);
        // Screen colliders are the 640x360 view grown by 20 units, and by 48 units for
        // projectiles.
        Near(new Vector2(660f, 380f), camera.ScreenCollision.size);
        Near(new Vector2(688f, 408f), camera.ScreenProjectilesCollision.size);

        PixelatedCamera[] layers = Object.FindObjectsOfType<PixelatedCamera>();
        Assert.Equal(new[] { "PixelatedCameraBack", "PixelatedCameraFront", "PixelatedCameraMiddle" }, layers.Select(p => p.name).OrderBy(n => n));
        foreach (PixelatedCamera p in layers)
        {
            Camera pixCam = p.GetComponent<Camera>();
            // Each pixelated layer renders to a 644x364 texture with size 182, two units more than
            // the main view on every side.
            Assert.Equal((644, 364, 182f), (pixCam.targetTexture.width, pixCam.targetTexture.height, pixCam.orthographicSize));
            Assert.Same(pixCam.targetTexture, p.ImageTexture.texture);
            Near(new Vector2(644f, 364f), p.CanvasTransform.sizeDelta);
            bool back = p.name == "PixelatedCameraBack", front = p.name == "PixelatedCameraFront";
            // Back and front layers each cull a single layer bit; the middle layer renders bits 4,
            // 15 and 19.
            Assert.Equal(back ? 1 << 31 : front ? 1 << 30 : (1 << 4) | (1 << 15) | (1 << 19), pixCam.cullingMask);
            Assert.Equal(back ? -50 : front ? 310 : -1, p.ImageCanvas.sortingOrder);
            Assert.Equal(back ? 21 : front ? 22 : 0, p.ImageCanvas.gameObject.layer);
            Assert.Same(back ? p.Outline3d : Level.Outline2d, p.ImageTexture.material);
        }

        CameraShaderColoring colors = Camera.main.GetComponent<CameraShaderColoring>();
        Assert.Same(Level.FrontCameraPreset, colors.preset);
        Assert.Same(Level.MiddleCameraPreset, camera.CameraMiddle.GetComponent<CameraShaderColoring>().preset);
        // Out-of-range preset values are clamped within a frame: brightness 9 becomes 4, energy
        // brightness -3 becomes -1, contrast 6 stays, and a ramp energy of 2 becomes 1.
        colors.preset.With(p => { p.brightnessAmount = 9f; p.energyBrightness = -3f; p.contrastAmount = 6f; });
        colors.rampEnergyAmount = 2f;
        Frames(1);
        Assert.Equal((4f, -1f, 6f, 1f), (colors.preset.brightnessAmount, colors.preset.energyBrightness, colors.preset.contrastAmount, colors.rampEnergyAmount));
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void CameraShakeShakesByWholePixelsAndRumblesUntilItDiesDown()
    {
        Play();
        Vector3 still = Camera.main.transform.position;
        GameObject go = Off("Shake", typeof(CameraShake));
        Activate(go);
        Assert.False(go.activeSelf);
        float most = 0f;
        for (int i = 0; i < 10; i++)
        {
            // Multiplying by 3 turns the offset into screen pixels at this resolution; x stays
            // within 6 pixels and y is a whole number.
            Vector3 offset = (Camera.main.transform.position - still) * 3f;
            Assert.InRange(Mathf.Abs(offset.x), 0f, 6f);
            Assert.Equal(Mathf.Round(offset.y), offset.y, 0.01f);
            most = Mathf.Max(most, Mathf.Abs(offset.x) + Mathf.Abs(offset.y));
            // Rumble must be on in every shaking frame and back to zero once the shake has died
            // down after 60 frames.
            Assert.True(InControl.InputManager.ActiveDevice.Vibration > 0f);
            Host.Frame();
        }
        Assert.True(most > 0f);
        Frames(60);
        Near(still, Camera.main.transform.position);
        Assert.Equal(0f, InControl.InputManager.ActiveDevice.Vibration);

        // With vibration turned off in the settings a new shake causes no rumble.
        SaveSettingsManager.Instance.State.Vibration = false;
        Activate(go);
        Assert.Equal(0f, InControl.InputManager.ActiveDevice.Vibration);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void BackgroundsAndPixelPerfectObjectsFollowTheCamera()
    {
        Play();
        // The camera mover is disabled so the camera stays at the fixed position set below.
        Camera.main.GetComponent<CameraMovement>().enabled = false;
        Camera.main.transform.position = V(100.4f, 40.6f, -100f);
        GameObject go = Off("Backdrop", typeof(Paralax), typeof(ParalaxInEditMode), typeof(PerspectiveScalePixelPerfect));
        go.GetComponent<Paralax>().With(p => { p.ParalaxMultiplier = 0.5f; p.Shift = V(0f, 10f, 5f); });
        GameObject far = Off("Far", typeof(Paralax));
        far.GetComponent<Paralax>().ParalaxVectorMultiplier = new Vector2(0.5f, 0.25f);
        GameObject parent = Off("Parent"), snapped = Off("Snapped", typeof(PixelPerfectParentTransform)), edge = Off("Edge", typeof(RelativeCoorPosFromCamera));
        parent.transform.position = V(10.4f, 3.6f);
        parent.transform.eulerAngles = V(0f, 0f, 37f);
        snapped.GetComponent<PixelPerfectParentTransform>().With(s => { s.Parent = parent.transform; s.RotationApproximation = 15f; });
        GameObject ball = Off("Ball", typeof(PixelPerfectParentTransform));
        ball.GetComponent<PixelPerfectParentTransform>().With(b => { b.LinkToPlayer = true; b.PositionApproximation = 0.5f; });
        GameObject anchor = Off("Anchor"), limits = Off("Limits", Level.gameObject, typeof(CatchingPlayerLimits));
        limits.GetComponent<CatchingPlayerLimits>().ParentPos = anchor;
        GameObject boy = Off("Boy", typeof(PixelBoy));
        Player.Get().transform.position = V(3.3f, 200f);
        foreach (GameObject o in new[] { go, far, snapped, edge, ball, limits, boy }) Activate(o);
        Frames(200);

        // Half parallax follows half the camera position, (50.2, 20.3), plus the (0, 10, 5) shift;
        // the far layer uses 0.5 and 0.25 per axis and gets (50.2, 10.15).
        Near(V(50.2f, 30.3f, 5f), go.transform.position);
        Near(V(50.2f, 10.15f, 0f), far.transform.position);
        // The snapped child rounds the parent's (10.4, 3.6) to (10, 4) and its 37° to the nearest
        // multiple of 15, which is 30°.
        Near(V(10f, 4f, 0f), snapped.transform.position);
        Assert.Equal(30f, snapped.transform.eulerAngles.z, 0.01f);
        Near(Player.Get().transform.position, ball.transform.position);
        // The edge object sits 330 units right of the camera's x.
        Near(V(100.4f + 330f, 0f, 0f), edge.transform.position);
        Assert.Equal(100f, limits.transform.localPosition.y, 0.1f);
        // Pixelated cameras sit at the camera position rounded to whole units, (100, 41).
        foreach (PixelatedCamera p in Object.FindObjectsOfType<PixelatedCamera>()) Near(V(100f, 41f, -100f), p.transform.position);
        Assert.Empty(Host.Exceptions);
    }
}
