/*
 * Drives the main camera every frame: it follows a target, clamps the result inside the level's
 * camera region, blends across target switches and adds screen shake and gamepad rumble.
 * InitCamera (or its preset overload) must run first; it sizes every camera for pixel-perfect
 * output, creates the pixelated cameras, sizes the screen colliders and seeds CamPos. LateUpdate
 * then chains UpdateCameraRegion, the dead-zone follow, ShakeUpdate, the transition blend and
 * GetCroppedCameraPos. CamPos holds the unshaken, cropped position from frame to frame; shake and
 * the player's CameraShiftingObject offset are added only when the transform is written.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;
using TMPro;

public class CameraMovement : MonoBehaviour {
	public bool EnableEditorScrolling = true;
	
	public float defaultCamSize = 140f;
	public float pixelPerfectSize = 1f;

	private float CamVertExtent;
	private float CamHorzExtent;

	private const float RecommendedCamSize = 180;

	private Vector3 ShakeVector = Vector3.zero;

	public Vector2 BottomLeftRect;
	public Vector2 TopRightRect;
	public bool UseCameraBoundingBox = true;

	private Vector3 CamPos;
	public GameObject ObjectToFollow;
    public Vector3 OldPosition;

	private float ActualTransitionTime;

	private PixelatedCamera PixelatedCameraInstance;
	private PixelatedCamera PixelatedCameraFrontInstance;
	private PixelatedCamera PixelatedCameraBackInstance;

	public Camera CameraBackground;
	public Camera CameraMiddle;
	public Camera CameraFront;
	//----3DTemple----//
	public Camera CameraBack3d;
	public PixelBoy PixelBoy3d;
	//----3DTemple----//

	public BoxCollider2D ScreenCollision;

	public BoxCollider2D ScreenProjectilesCollision;
    public float FpsRefreshTime = 0.1f;

	public Vector2 NativeResolution;

    public float CameraRegionLerpSpeed = 1f;

	private float TransitionTime;
	//Screenshake
	private float Power;
	private bool ShakeGamepad = false;

	public bool ExactPosition;

	private float Fps;
	private float ActualFpsRefteshTime;

	/// <summary>
	/// Only valid after InitCamera, which creates PixelatedCameraInstance.
	/// </summary>
	public void SetCustomCameraShader(Material customMat) {
		PixelatedCameraInstance.SetCustomShader(customMat);
	}

	/// <summary>
	/// Each call moves ActualCameraShift a step toward the level's CameraShift, so the ease
	/// advances once for every call. Returns zero when no level definition is loaded.
	/// </summary>
	private Vector3 GetActivePositionOffset(Transform trans) {
		if (Player.Get().LevelDefinitionScript == null) return Vector3.zero;

		ActualCameraShift = Mathf.Lerp(
			ActualCameraShift,
			Player.Get().LevelDefinitionScript.CameraShift,
			Time.deltaTime * CameraRegionLerpSpeed
		);
		return trans.transform.position + Vector3.up * ActualCameraShift;
	}

	/// <summary>
	/// Restarts the blend from OldPosition to the new target over transitionTime seconds. With
	/// ExactPosition the blend starts at the new target's own offset position; otherwise it starts
	/// at the current camera position. When there was no previous target and ExactPosition is off,
	/// OldPosition keeps its earlier value.
	/// </summary>
	public void SetObjectToFollow(GameObject obj, float transitionTime = 0.5f) {
		if (ObjectToFollow != null && !ExactPosition) {
            OldPosition = CamPos;
        } else if (ExactPosition) {
			OldPosition = GetActivePositionOffset(obj.transform);
        }

		ObjectToFollow = obj;
		ActualTransitionTime = 1;
		TransitionTime = transitionTime;
	}

	private float ActualCameraShift;


	/// <summary>
	/// Runs after the frame's Update calls, so the camera follows positions that have already moved
	/// this frame.
	/// </summary>
	void LateUpdate () {
		// With no target set, the camera falls back to the player's follow object and blends from
		// the player's position.
		if (ObjectToFollow == null) {
			ObjectToFollow = Player.Get().CameraFollowPlayer;
			OldPosition = GetActivePositionOffset(Player.Get().transform);
		}
		if (Player.Get().LevelDefinitionScript == null) return;

		UpdateCameraRegion(Time.deltaTime);
		
		Vector2 shift;
		
		// Only the robot form, following the default player target and without ExactPosition, gets
		// a 20 by 30 dead zone; every other case tracks the target exactly.
		if (PlayerStates.Instance.ActualForm == PlayerStates.Type.Robot && !ExactPosition && ObjectToFollow == Player.Get().CameraFollowPlayer) {
			shift = new Vector2(20, 30);
		} else {
			shift = new Vector2(0, 0);
		}
		
		
		// The follow target may sit up to shift.x / shift.y from the camera before it moves;
		// beyond that the camera trails the target by exactly the shift, e.g. distance.x 35 with
		// shift.x 20 gives target.x + 20.
		// The offset is read once a frame, so the camera shift eases at CameraRegionLerpSpeed.
		Vector3 followPos = GetActivePositionOffset(ObjectToFollow.transform);
		Vector3 distanceFromObjectToFollow = CamPos - followPos;
		Vector3 curObjectPos = followPos;
		// Forced to z -100, the depth GetCroppedCameraPos also uses.
		curObjectPos.z = -100;

		bool shiftingX = false;
		bool shiftingY = false;
		
		if (distanceFromObjectToFollow.x > shift.x) {
			shiftingX = true;
			curObjectPos.x = followPos.x+distanceFromObjectToFollow.x-(distanceFromObjectToFollow.x-shift.x);
		}
		else if (distanceFromObjectToFollow.x < -shift.x) {
			shiftingX = true;
			curObjectPos.x = followPos.x+distanceFromObjectToFollow.x-(distanceFromObjectToFollow.x+shift.x);
		}
		
		
		if (distanceFromObjectToFollow.y > shift.y) {
			shiftingY = true;
			curObjectPos.y = followPos.y+distanceFromObjectToFollow.y-(distanceFromObjectToFollow.y-shift.y);
		}
		else if (distanceFromObjectToFollow.y < -shift.y) {
			shiftingY = true;
			curObjectPos.y = followPos.y+distanceFromObjectToFollow.y-(distanceFromObjectToFollow.y+shift.y);
		}
		
		// Inside the dead zone the camera holds that axis where it already is.
		if (!shiftingX)
			curObjectPos.x = CamPos.x;
		if (!shiftingY)
			curObjectPos.y = CamPos.y;
		
		//Shake logic
        ShakeUpdate(Time.unscaledDeltaTime);

		// ActualTransitionTime counts from 1 down to 0 over TransitionTime seconds, blending from
		// OldPosition to the live position; TransitionTime of zero is an instant cut.
		ActualTransitionTime = TransitionTime > 0 ? ActualTransitionTime - Time.deltaTime/TransitionTime : 0;
		if (ActualTransitionTime < 0) {
			ActualTransitionTime = 0;
		}
		// With ActualTransitionTime 0.5 the camera sits halfway between OldPosition and the live
		// follow position.
		curObjectPos = Vector3.Lerp(OldPosition, curObjectPos, 1-ActualTransitionTime);


		if (UseCameraBoundingBox) {
			CamPos = GetCroppedCameraPos(curObjectPos);
		} else {
			CamPos = curObjectPos;
		}
		
		// The shake and the shifting object's local offset are added here but not stored in
		// CamPos, so neither one builds up over frames.
		Camera.main.transform.position = CamPos 
			+ Player.Get().CameraShiftingObject.transform.localPosition
			+ ShakeVector;

        if (Main.Get().MainMenuInstance != null && Main.Get().DebugInfo) {
			GetFPS();
			Main.Get().MainMenuInstance.ResolutionText.text = "Native Res: "+NativeResolution.x+"X"+NativeResolution.y+" @"+Screen.currentResolution.refreshRate+ "Hz , Game FPS: " + Fps+", VSync: "+Main.Get().VSync;
        }
    }

    /// <summary>
    /// Shows the rate of a single frame, sampled once every FpsRefreshTime seconds, not an average
    /// over that period.
    /// </summary>
    private void GetFPS() {
		ActualFpsRefteshTime += Time.unscaledDeltaTime;
		if (ActualFpsRefteshTime >= FpsRefreshTime) {
			ActualFpsRefteshTime = 0;
			Fps = Mathf.RoundToInt(1 / Time.unscaledDeltaTime);
		}
    }

    //Screenshake call
    public void ShakeCamera(float power, bool rumble, bool resetTimer) {
		// ShakeUpdate calls this every frame with resetTimer false, so each frame draws a new
		// random offset within the decaying power.
		Vector2 shitOffset = new Vector2(UnityEngine.Random.Range(-power, power), UnityEngine.Random.Range(-power, power));

        if (resetTimer) {
			// Adds to the running power so that overlapping shakes stack.
			Power += power;
		} else {
			Power = power;
		}

		ShakeVector.x = Mathf.Round(shitOffset.x / pixelPerfectSize) * pixelPerfectSize;
		ShakeVector.y = Mathf.Round(shitOffset.y / pixelPerfectSize) * pixelPerfectSize;

		// Rumble stays on once requested, until ShakeUpdate clears it.
		if (!ShakeGamepad) ShakeGamepad = rumble;
	}

	/// <summary>
	/// Decays Power toward zero by a fraction of deltaTime * 5 each frame; with Power 2 and
	/// deltaTime 0.02 the next power is 1.8. Below 0.1 it snaps to zero and rumble stops. Motor
	/// strength is Power / 5.
	/// </summary>
	private void ShakeUpdate(float deltaTime) {
		if (!SaveSettingsManager.Instance.State.Vibration) ShakeGamepad = false;
		ShakeCamera(Mathf.Lerp(Power, 0, deltaTime * 5), ShakeGamepad, false); 
		if (Power < 0.1) {
			Power = 0;
			ShakeGamepad = false;
		}
		if (ShakeGamepad) {
			InControl.InputManager.ActiveDevice.Vibrate(Power / 5);
		} else {
			InControl.InputManager.ActiveDevice.Vibrate(0);
		}
	}
	
	/// <summary>
	/// Reads the editor game view size through reflection on a non-public static editor method.
	/// </summary>
	public Vector2 GetMainGameViewSize()
	{
		Type T = Type.GetType("UnityEditor.GameView,UnityEditor");
		MethodInfo GetSizeOfMainGameView = T.GetMethod("GetSizeOfMainGameView",BindingFlags.NonPublic | BindingFlags.Static);
		return  (Vector2)GetSizeOfMainGameView.Invoke(null,null);
	}
	
	/// <summary>
	/// Picks the largest whole-number scale of a 360-pixel-high view that fits the screen. Screen
	/// height 1080 gives scale 3, defaultCamSize 180 and pixelPerfectSize 1/3. Height 900 gives
	/// scale 2, size 225 and pixelPerfectSize 0.5. Heights below 360 use scale 1.
	/// </summary>
	public void FindBestCameraSize() {
		int screenHeight = Screen.height;
		if (screenHeight == 0) {
			return;
		}
		float cameraSize = screenHeight/360f;
		cameraSize = Mathf.FloorToInt(cameraSize);
		// Keeps the next division from dividing by zero on screens shorter than 360 pixels.
		if (cameraSize == 0) {cameraSize = 1;}
		defaultCamSize = screenHeight/cameraSize/2f;
		pixelPerfectSize = defaultCamSize*2/screenHeight;
		
		NativeResolution.y = defaultCamSize*2;
		NativeResolution.x = NativeResolution.y*Camera.main.aspect;
	}

	/// <summary>
	/// Sets the shift outright, with no easing, so the first frame starts at the level's shift
	/// value.
	/// </summary>
	public void InitCamera(CameraShaderPreset frontCameraPreset, CameraShaderPreset middleCameraPreset, CameraShaderPreset backgroundCameraPreset,  float shift) {
		InitCamera();
		ActualCameraShift = shift;
		SetShader(Camera.main, frontCameraPreset);
		SetShader(CameraMiddle, middleCameraPreset);
		SetShader(CameraBackground, backgroundCameraPreset);
	}

	

	/// <summary>
	/// Gives every orthographic camera that is present the same size, so the layers line up.
	/// </summary>
	public void SetCameras() {
		FindBestCameraSize();
		Camera.main.orthographicSize = defaultCamSize;
		if (CameraBackground != null) {
			CameraBackground.orthographicSize = defaultCamSize;
		}
		if (CameraMiddle != null) {
			CameraMiddle.orthographicSize = defaultCamSize;
		}
		if (CameraFront != null) {
			CameraFront.orthographicSize = defaultCamSize;
		}
		if (CameraBack3d != null) {
			// Picks a field of view at which a plane 2000 units away shows the same height as the
			// orthographic cameras, whose size is half that height.
			CameraBack3d.fieldOfView = Mathf.Atan2(defaultCamSize, 2000.0f) * Mathf.Rad2Deg*2;
			// Gets the same width as the pixelated cameras' render width in InitCamera.
			PixelBoy3d.h = Mathf.RoundToInt(defaultCamSize*Camera.main.aspect*2);
		}
	}

	/// <summary>
	/// Eases the region corners toward the level's bounding box by time * CameraRegionLerpSpeed per
	/// call, so region changes slide instead of cutting.
	/// </summary>
	public void UpdateCameraRegion(float time) {
        if (Player.Get().LevelDefinitionScript == null) return;

        BottomLeftRect = Vector2.Lerp(
			BottomLeftRect, 
			Player.Get().LevelDefinitionScript.CameraBoundingBox.bounds.min,
			time * CameraRegionLerpSpeed
		);
		
		TopRightRect = Vector2.Lerp(
			TopRightRect, 
			Player.Get().LevelDefinitionScript.CameraBoundingBox.bounds.max,
			time * CameraRegionLerpSpeed
		);
	}
	
	/// <summary>
	/// Snaps the region to the level bounds with no easing; used at init.
	/// </summary>
	public void SetCameraRegion() {
		if (Player.Get().LevelDefinitionScript != null) {
			BottomLeftRect = Player.Get().LevelDefinitionScript.CameraBoundingBox.bounds.min;
			TopRightRect = Player.Get().LevelDefinitionScript.CameraBoundingBox.bounds.max;
		}
	}

    /// <summary>
    /// UI canvases scale by the rounded inverse of pixelPerfectSize, which is 3 on a 1080-pixel
    /// screen.
    /// </summary>
    public void InitCamera() {
		SetCameras();

		CamVertExtent = defaultCamSize;
		
		CanvasScaler scaler = Main.Get().CanvasRect.GetComponent<CanvasScaler> ();
		if (scaler != null) {
			scaler.scaleFactor = Mathf.Round (1 / pixelPerfectSize);
		}
		
		Main.Get().BubbleCanvas.scaleFactor = Mathf.Round(1 / pixelPerfectSize);
		
		SetCameraRegion();
		
		// Each pixelated camera is created from the resource only once; later calls only
		// reconfigure the existing instances.
		if (PixelatedCameraInstance == null) {
			PixelatedCameraInstance = Instantiate(Resources.Load("CameraPixelated", typeof(PixelatedCamera))) as PixelatedCamera;
		}
		if (PixelatedCameraFrontInstance == null) {
			PixelatedCameraFrontInstance = Instantiate(Resources.Load("CameraPixelated", typeof(PixelatedCamera))) as PixelatedCamera;
		}
		if (PixelatedCameraBackInstance == null) {
			PixelatedCameraBackInstance = Instantiate(Resources.Load("CameraPixelated", typeof(PixelatedCamera))) as PixelatedCamera;
		}
		
		// Render size is the view in world units: rounded defaultCamSize * aspect * 2 wide and
		// rounded defaultCamSize * 2 high.
		PixelatedCameraInstance.SetPixelCamera (
			"PixelatedCameraMiddle",
			Mathf.RoundToInt(defaultCamSize*Camera.main.aspect*2),
			Mathf.RoundToInt(defaultCamSize)*2, -1,
			(1 << 4) | (1 << 15) | (1 << 19),
			false,
			0
		);
		
		PixelatedCameraFrontInstance.SetPixelCamera (
			"PixelatedCameraFront",
			Mathf.RoundToInt(defaultCamSize*Camera.main.aspect*2), 
			Mathf.RoundToInt(defaultCamSize)*2, 310,
			1 << 30,
			false,
			22
		);
		
		PixelatedCameraBackInstance.SetPixelCamera (
			"PixelatedCameraBack", 
			Mathf.RoundToInt(defaultCamSize*Camera.main.aspect*2), 
			Mathf.RoundToInt(defaultCamSize)*2, -50, 
			1 << 31, 
			true, 
			21
		);
		
		float height = Camera.main.orthographicSize*2;

		// The collision boxes cover the visible area plus a margin, 20 units for the screen and 48
		// for projectiles.
		ScreenCollision.size = new Vector2(
			height*Camera.main.aspect + 20, 
			height + 20
		);

		ScreenProjectilesCollision.size = new Vector2(
			height*Camera.main.aspect + 48, 
			height + 48
		);
		
		// Seeds CamPos so the first LateUpdate follows from where the camera already is.
		CamPos = Camera.main.transform.position;
	}

	/// <summary>
	/// Does nothing when the camera has no coloring component or no preset is given.
	/// </summary>
	void SetShader(Camera cam, CameraShaderPreset preset) {
		CameraShaderColoring colors = cam.GetComponent<CameraShaderColoring>();
		if (colors == null) {return;}
		if (preset == null) {return;}
		colors.preset = preset;
	}

	/// <summary>
	/// Shrinks the region by the view's half-extents so the view edges never leave it, then clamps
	/// the position. When the region is narrower than the view, that axis locks to the region
	/// centre: region x from 0 to 400 with half-width 320 gives limits of 320 and 80, so x is fixed
	/// at 200.
	/// </summary>
	public Vector3 GetCroppedCameraPos(Vector3 position) {
        Vector2 bottomLeftWithOffset, topRigthWithOffset;

        Vector2 bounds = Vector3.zero;
		bounds.y = defaultCamSize;
		bounds.x = Camera.main.aspect * bounds.y;
		
		CamVertExtent = bounds.y;
		CamHorzExtent = Camera.main.aspect * Camera.main.orthographicSize;

		position.z = -100;
		
		bottomLeftWithOffset = BottomLeftRect;
		topRigthWithOffset = TopRightRect;
		
		
		bottomLeftWithOffset.x = bottomLeftWithOffset.x+CamHorzExtent;
		bottomLeftWithOffset.y = bottomLeftWithOffset.y+CamVertExtent;
		
		topRigthWithOffset.x = topRigthWithOffset.x-CamHorzExtent;
		topRigthWithOffset.y = topRigthWithOffset.y-CamVertExtent;
		
		if (topRigthWithOffset.x < bottomLeftWithOffset.x) {
			topRigthWithOffset.x = (BottomLeftRect.x+TopRightRect.x)/2;
			bottomLeftWithOffset.x = topRigthWithOffset.x;
		}
		if (topRigthWithOffset.y < bottomLeftWithOffset.y) {
			topRigthWithOffset.y = (BottomLeftRect.y+TopRightRect.y)/2;
			bottomLeftWithOffset.y = topRigthWithOffset.y;
		}
		
		if (position.x < bottomLeftWithOffset.x) position.x = bottomLeftWithOffset.x;
		if (position.y < bottomLeftWithOffset.y) position.y = bottomLeftWithOffset.y;
		if (position.x > topRigthWithOffset.x) position.x = topRigthWithOffset.x;
		if (position.y > topRigthWithOffset.y) position.y = topRigthWithOffset.y;
		
		return position;
	}
}
