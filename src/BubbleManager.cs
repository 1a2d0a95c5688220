/*
 * Shows a speech bubble above a world object, types its text out one character at a time with a
 * sound, and lets Jump finish or close it. Each LateUpdate fades an optional action-key hint,
 * advances a hold-to-skip meter, then, while text is shown, reads input, positions the bubble and
 * reveals characters. ShowBubble or ShowBubbleID must run first to set the followed transform.
 * InitSkip arms or disarms skipping; other code reads SkipAllPressed once the meter fills.
 */
using System;
using InControl;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;

public class BubbleManager : MonoBehaviour
{
	public AudioSource BubbleTextSound;
	/// <summary>
	/// Cached once in Awake from the inspector value, so muting during pause can restore it
	/// afterwards.
	/// </summary>
	private float BubbleTextSoundVolume;
	public TextMeshProUGUI BubbleText;
	public TextId BubbleTextID;
	public bool TextShown;
	/// <summary>
	/// Count of revealed characters, copied into maxVisibleCharacters every frame; it is capped at
	/// the text length.
	/// </summary>
	private int ActualVisibleCharacters;
	private float ActualTime;
	public float OneCharacterDelay;
	public Animator BubbleAnimator;
	public GameObject ArrowNext;
	public bool CanSkip = true;
	public CanvasGroup SkipCanvas;
	public CanvasGroup SkipInfoCanvas;
	public LayoutGroup ParentForInfoKey;
	public RectTransform SkipFill;
	public RectTransform SkipParent;
	/// <summary>
	/// Seconds the skip inputs have been held, kept in the range 0 to SkipTime by ShowSkipObject.
	/// </summary>
	private float actualSkipTime;
	public float SkipTime;
	public bool SkipAllPressed;
	public bool CanBeSkipped;
	public RectTransform BubbleImage;
	public RectTransform BubbleCanvasTransform;
	public CanvasGroup BubbleTransparencyCanvas;
	public RectTransform BubbleArrow;
	public bool ButtonInfoDisplayed;
	private int InfoKeyID;
	public TextMeshProUGUI ButtonInfoText;
	public bool InfoKeyDisplayed;
	private InputDeviceStyle LastDeviceStyleUsed;
	private BindingSourceType LastBindingSourceUsed;
	public int InitialBubbleFontSize = 8;
	private float ActualInfoTransparency;
	private bool CanMirror;
	private bool MirrorY;
	/// <summary>
	/// Seconds between new random shake offsets.
	/// </summary>
	private float ShakeTime = 0.0333f;
	private Vector3 ShakeVector = Vector3.zero;
	private bool Shake;
	private float ActualShakeTime;
	private Transform ParentObject;

	private void Awake()
	{
		if (this.BubbleTextSoundVolume == 0f)
		{
			this.BubbleTextSoundVolume = this.BubbleTextSound.volume;
		}
	}

	private void Start()
	{
		this.TextShown = false;
		this.BubbleAnimator.SetTrigger("Hide");
		this.BubbleTextSound.gameObject.SetActive(false);
	}

	/// <summary>
	/// Clears InfoKeyDisplayed, so the next ShowButtonInfo redraws the key icon.
	/// </summary>
	private void ResetControlerKeys()
	{
		Main.Get().RedefineKeysInstance.FeedData();
		this.InfoKeyDisplayed = false;
		this.SkipInfoCanvas.gameObject.SetActive(false);
	}

	/// <summary>
	/// Starting from 1 when switching off makes LateUpdate fade the hint out from full opacity.
	/// </summary>
	public void DisableButtonInfo()
	{
		if (this.ButtonInfoDisplayed)
		{
			this.ActualInfoTransparency = 1f;
		}
		this.ButtonInfoDisplayed = false;
	}

	/// <summary>
	/// Starting from 0 when switching on makes LateUpdate fade the hint in.
	/// </summary>
	public void EnableButtonInfoText(int actionId, string actionTextId)
	{
		if (!this.ButtonInfoDisplayed)
		{
			this.ActualInfoTransparency = 0f;
		}
		this.ButtonInfoDisplayed = true;
		this.InfoKeyID = actionId;
		this.ButtonInfoText.text = Localization.Instance.GetText(actionTextId);
		this.SkipInfoCanvas.gameObject.SetActive(false);
		this.ResetControlerKeys();
	}

	/// <summary>
	/// Called each frame while the hint is on; the icon is redrawn only when it is missing, a
	/// gamepad change was flagged, the device style changes or the last input type changes.
	/// </summary>
	public void ShowButtonInfo()
	{
		if (Main.Get().RedefineKeysInstance.gameActions == null || Main.Get().GamepadChange || !this.InfoKeyDisplayed)
		{
			Main.Get().GamepadChange = false;
			this.ResetControlerKeys();
		}
		if (this.LastDeviceStyleUsed != InputManager.ActiveDevice.DeviceStyle)
		{
			this.LastDeviceStyleUsed = InputManager.ActiveDevice.DeviceStyle;
			this.ResetControlerKeys();
		}
		if (this.LastBindingSourceUsed != Main.Get().InputAdapter.actions.LastInputType)
		{
			this.LastBindingSourceUsed = Main.Get().InputAdapter.actions.LastInputType;
			this.ResetControlerKeys();
		}
		if (this.InfoKeyDisplayed)
		{
			return;
		}
		// For a controller, one button is drawn for each connected device whose style matches the
		// active device, so two matching devices draw two icons.
		if (Main.Get().InputAdapter.actions.LastInputType == BindingSourceType.DeviceBindingSource)
		{
			for (int i = 0; i < InputManager.Devices.Count; i++)
			{
				if (InputManager.Devices[i].DeviceStyle == InputManager.ActiveDevice.DeviceStyle)
				{
					Main.Get().RedefineKeysInstance.DisplayButton(this.InfoKeyID, 0, i, this.ParentForInfoKey.transform);
					this.InfoKeyDisplayed = true;
				}
			}
		}
		else
		{
			int preset = 0;
			int kbdkey = 0;
			// Picks the last preset and button marked as keyboard; if none is marked, preset 0 and
			// button 0 are used.
			for (int j = 0; j < Main.Get().RedefineKeysInstance.gameActions[this.InfoKeyID].buttonPresets.Count; j++)
			{
				for (int k = 0; k < Main.Get().RedefineKeysInstance.gameActions[this.InfoKeyID].buttonPresets[j].attachedDevicesButtons.Count; k++)
				{
					if (Main.Get().RedefineKeysInstance.gameActions[this.InfoKeyID].buttonPresets[j].attachedDevicesButtons[k].keyboard)
					{
						preset = j;
						kbdkey = k;
					}
				}
			}
			Main.Get().RedefineKeysInstance.DisplayButton(this.InfoKeyID, preset, kbdkey, this.ParentForInfoKey.transform);
			Helper.Log("Keyboard Pressed");
			this.InfoKeyDisplayed = true;
		}
		// Toggling the layout group forces it to lay out the new icon again.
		this.ParentForInfoKey.GetComponent<HorizontalLayoutGroup>().enabled = false;
		this.ParentForInfoKey.GetComponent<HorizontalLayoutGroup>().enabled = true;
	}

	/// <summary>
	/// True arms skipping with an empty meter; false disarms it and clears the cancel flag.
	/// </summary>
	public void InitSkip(bool start = true)
	{
		if (start)
		{
			this.SkipAllPressed = false;
			this.CanBeSkipped = true;
			this.actualSkipTime = 0f;
			this.SkipCanvas.alpha = 0f;
			this.CanSkip = true;
			return;
		}
		this.SkipCanvas.alpha = 0f;
		this.SkipAllPressed = false;
		this.actualSkipTime = 0f;
		this.CanBeSkipped = false;
		Main.Get().CancelWasPressed = false;
	}

	/// <summary>
	/// Places the bubble 48 units above the parent's screen point, offset 8 units away from the
	/// side it faces, and clamps it inside the canvas.
	/// </summary>
	private void SetBubblePosition()
	{
		Vector3 pos = Helper.Get3dTo2d(this.ParentObject.position + Vector3.up * 48f, Main.Get().CanvasRect, Camera.main);
		if (this.MirrorY)
		{
			pos.y -= 48f;
		}
		// Points left of centre, or any point when mirroring is off, put the bubble to the right
		// with its arrow unflipped; otherwise it goes left with the arrow flipped on x.
		if (pos.x <= 0f || !this.CanMirror)
		{
			pos += Vector3.right * 8f;
			if (this.MirrorY)
			{
				this.BubbleArrow.localScale = new Vector3(1f, -1f, 1f);
			}
			else
			{
				this.BubbleArrow.localScale = new Vector3(1f, 1f, 1f);
			}
		}
		else
		{
			pos -= Vector3.right * 8f;
			if (this.MirrorY)
			{
				this.BubbleArrow.localScale = new Vector3(-1f, -1f, 1f);
			}
			else
			{
				this.BubbleArrow.localScale = new Vector3(-1f, 1f, 1f);
			}
		}
		Vector3 BubbleArrowPos = pos;
		// With a 320-wide canvas and a 100-wide bubble, x is kept within -109 and 109.
		float bound = -this.BubbleCanvasTransform.sizeDelta.x / 2f + this.BubbleImage.rect.width / 2f + 1f;
		if (pos.x < bound)
		{
			pos.x = bound;
		}
		bound = this.BubbleCanvasTransform.sizeDelta.x / 2f - this.BubbleImage.rect.width / 2f - 1f;
		if (pos.x > bound)
		{
			pos.x = bound;
		}
		bound = -this.BubbleCanvasTransform.sizeDelta.y / 2f + 7f;
		if (pos.y < bound)
		{
			pos.y = bound;
		}
		bound = this.BubbleCanvasTransform.sizeDelta.y / 2f - this.BubbleImage.rect.height - 22f;
		if (pos.y > bound)
		{
			pos.y = bound;
		}
		// Distance between where the bubble wanted to be and where it was clamped. Above half the
		// bubble width the arrow could not reach the target, so the bubble is hidden.
		float arrowOffset = BubbleArrowPos.x - pos.x;
		if (Mathf.Abs(arrowOffset) > this.BubbleImage.rect.width / 2f)
		{
			this.BubbleTransparencyCanvas.alpha = 0f;
		}
		else
		{
			this.BubbleTransparencyCanvas.alpha = 1f;
		}
		// Keeps the arrow at least 12 units inside each edge; for a 100-wide bubble the offset
		// stays within -38 and 38.
		if (arrowOffset >= this.BubbleImage.rect.width / 2f - 12f)
		{
			arrowOffset = this.BubbleImage.rect.width / 2f - 12f;
		}
		else if (arrowOffset <= -this.BubbleImage.rect.width / 2f + 12f)
		{
			arrowOffset = -this.BubbleImage.rect.width / 2f + 12f;
		}
		Vector3 arrowPositions = Vector3.zero;
		arrowPositions.x = arrowOffset;
		if (this.MirrorY)
		{
			arrowPositions.y = this.BubbleImage.rect.height;
		}
		this.BubbleArrow.anchoredPosition = arrowPositions;
		base.transform.localPosition = pos;
		if (this.Shake)
		{
			this.ActualShakeTime += Time.deltaTime;
			if (this.ActualShakeTime > this.ShakeTime)
			{
				this.ActualShakeTime = 0f;
				// The integer overload returns -1 or 0 on each axis.
				this.ShakeVector = new Vector3(UnityEngine.Random.Range(-1, 1), UnityEngine.Random.Range(-1, 1), 0f);
			}
			base.transform.localPosition += this.ShakeVector;
		}
	}

	/// <summary>
	/// Fills the hold-to-skip meter; once it reaches SkipTime, SkipAllPressed is set and the cancel
	/// and player jump flags are cleared.
	/// </summary>
	private void ShowSkipObject()
	{
		if (!this.CanBeSkipped)
		{
			return;
		}
		this.CheckSkipKey();
		if (this.actualSkipTime < 0f)
		{
			this.actualSkipTime = 0f;
		}
		if (this.actualSkipTime >= this.SkipTime)
		{
			Main.Get().CancelWasPressed = false;
			this.SkipAllPressed = true;
			this.actualSkipTime = this.SkipTime;
			this.SkipCanvas.alpha = 0f;
			Player.Get().PressedJump = false;
			Player.Get().CanPressJumpAgain = false;
		}
		else
		{
			// Opacity ramps in late: with SkipTime 2 it is 0 at 0.25 seconds held and 1 at 0.5
			// seconds.
			this.SkipCanvas.alpha = this.actualSkipTime / (this.SkipTime / 8f) - this.SkipTime / 2f;
		}
		Vector2 sizeDelta = this.SkipFill.sizeDelta;
		// With SkipTime 2, one second held and a 100-wide parent, the fill is 48 wide.
		sizeDelta.x = this.actualSkipTime / this.SkipTime * this.SkipParent.sizeDelta.x - 2f;
		this.SkipFill.sizeDelta = sizeDelta;
	}

	private void LateUpdate()
	{
		if (this.ButtonInfoDisplayed)
		{
			// The fade-in is half as fast as the fade-out below; the canvas is switched off under
			// 0.1 opacity.
			this.ActualInfoTransparency = Mathf.Lerp(this.ActualInfoTransparency, 1f, Time.unscaledDeltaTime * 4f);
			this.ShowButtonInfo();
		}
		else
		{
			this.ActualInfoTransparency = Mathf.Lerp(this.ActualInfoTransparency, 0f, Time.unscaledDeltaTime * 8f);
		}
		this.SkipInfoCanvas.alpha = this.ActualInfoTransparency;
		if (this.ActualInfoTransparency < 0.1f)
		{
			this.SkipInfoCanvas.gameObject.SetActive(false);
		}
		else
		{
			this.SkipInfoCanvas.gameObject.SetActive(true);
		}
		this.ShowSkipObject();
		if (!this.TextShown)
		{
			return;
		}
		this.GetControls();
		if (Main.Get().Pause)
		{
			this.BubbleTextSound.volume = 0f;
		}
		else
		{
			this.BubbleTextSound.volume = this.BubbleTextSoundVolume;
		}
		this.SetBubblePosition();
		// At most one character appears per frame: with a delay of 0.05 and frames of 0.016
		// seconds, a character appears about every fourth frame.
		this.ActualTime += Time.deltaTime;
		if (this.ActualTime > this.OneCharacterDelay)
		{
			this.ActualTime -= this.OneCharacterDelay;
			this.ActualVisibleCharacters++;
		}
		// The typing sound stops three characters before the end.
		if (this.ActualVisibleCharacters > this.BubbleText.text.Length - 3)
		{
			this.BubbleTextSound.gameObject.SetActive(false);
		}
		if (this.ActualVisibleCharacters > this.BubbleText.text.Length)
		{
			this.ActualVisibleCharacters = this.BubbleText.text.Length;
			if (this.CanSkip)
			{
				this.ArrowNext.SetActive(true);
			}
		}
		this.BubbleText.maxVisibleCharacters = this.ActualVisibleCharacters;
	}

	/// <summary>
	/// Resets the typewriter and places the bubble at once, so it does not show for a frame at an
	/// old position.
	/// </summary>
	public void ShowBubble(string bubbleText, Transform parentTransform, bool canMirror = true, bool mirrorY = false, int fontSizeMultiplier = 1, bool shake = false, bool show_animation = true)
	{
		this.CanMirror = canMirror;
		this.MirrorY = mirrorY;
		this.BubbleTextSound.gameObject.SetActive(true);
		this.BubbleText.text = bubbleText;
		this.ActualVisibleCharacters = 0;
		this.ActualTime = 0f;
		this.TextShown = true;
		this.Shake = shake;
		this.BubbleText.maxVisibleCharacters = this.ActualVisibleCharacters;
		this.BubbleText.fontSize = this.InitialBubbleFontSize * fontSizeMultiplier;
		if (show_animation)
		{
			this.BubbleAnimator.SetTrigger("Show");
		}
		this.ParentObject = parentTransform;
		this.SetBubblePosition();
		this.ArrowNext.SetActive(false);
	}

	/// <summary>
	/// Stores the id on BubbleTextID, then shows the localized text for it.
	/// </summary>
	public void ShowBubbleID(string bubbleId, Transform parentTransform, bool canMirror = true, bool mirrorY = false, int fontSizeMultiplier = 1, bool shake = false, bool show_animation = true)
	{
		this.BubbleTextID.SetId(bubbleId);
		this.ShowBubble(Localization.Instance.GetText(bubbleId), parentTransform, canMirror, mirrorY, fontSizeMultiplier, shake, show_animation);
	}

	public void HideBubble()
	{
		this.TextShown = false;
		this.BubbleAnimator.SetTrigger("Hide");
		this.BubbleTextSound.gameObject.SetActive(false);
		this.ArrowNext.SetActive(false);
		// Empties the skip meter.
		this.actualSkipTime = 0f;
	}

	/// <summary>
	/// The first Jump press reveals the whole text and the next one closes the bubble; both are
	/// ignored while CanSkip is false.
	/// </summary>
	private void GetControls()
	{
		if (Main.Get().InputAdapter.actions.Jump.WasPressed && this.CanSkip)
		{
			if (this.ActualVisibleCharacters < this.BubbleText.text.Length)
			{
				this.ActualVisibleCharacters = this.BubbleText.text.Length;
			}
			else
			{
				this.HideBubble();
			}
		}
	}

	private void CheckSkipKey()
	{
		if (Main.Get().InputAdapter.actions.Jump.IsPressed || Main.Get().InputAdapter.actions.Pause.IsPressed || Main.Get().InputAdapter.actions.Back.IsPressed)
		{
			this.actualSkipTime += Time.unscaledDeltaTime;
			// Pause or Back push the meter straight to one eighth of SkipTime, which Jump does
			// not.
			if ((Main.Get().InputAdapter.actions.Pause.IsPressed || Main.Get().InputAdapter.actions.Back.IsPressed) && this.actualSkipTime < this.SkipTime / 8f)
			{
				this.actualSkipTime = this.SkipTime / 8f;
			}
		}
		else
		{
			// Released input drains the meter four times faster than it fills.
			this.actualSkipTime -= Time.deltaTime * 4f;
		}
	}
}
