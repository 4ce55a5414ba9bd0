/*
 * Fades a CanvasGroup's alpha in or out over a duration along an animation curve, either on a
 * chosen window or on a shared full-screen overlay canvas. For the full-screen case, Run finds the
 * canvas by name or builds one with a stretched RawImage. It keeps that canvas across scene loads
 * and tints it with the fade color and texture. Run starts a coroutine that sets the alpha each
 * frame and calls Stop when done, and Stop halts the coroutine. After a fade in with the destroy
 * flag set, the faded object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using EldeVia.CAT;
using EldeVia.CAT.Values;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EldeVia.CAT
{
    [CATegory("Action/UI")]
    [CATDescription("Fades the screen either in or out to a specified color or Texture.",
        "fadeType: Whether to fade in or out.",
        "fadeColor: The color to fade to.", "fadeTexture: The texture to fade to.",
        "fadeDuration: How long the fade should take in seconds.",
        "curve: The rate of the fade over the duration.", 
        "sortingLayer: What sorting layer to have the fade happen on.")]
    public class FadeScreenAction : CATAction
    {
        [Tooltip("Whether to fade in or out.")]
        public FadeType fadeType;

        [Tooltip("What window to fade, leave at none to fade the entire screen.")]
        public CATarget window = new CATarget(CATargetType.None);

        [Tooltip("The color to fade to.")]
        public ColorValue fadeColor = new ColorValue(UnityEngine.Color.black);

        [Tooltip("The texture to fade to.")]
        public TextureValue fadeTexture;

        [Tooltip("How long the fade should take in seconds.")]
        public FloatValue fadeDuration;

        [Tooltip("The rate of the fade over the duration.")]
        public AnimationCurve curve;

        [Tooltip("What sorting layer to have the fade happen on.")]
        public IntegerValue sortingLayer = new IntegerValue(999);

        /// <summary>
        /// Absolute value of fadeDuration taken at Run, so a duration of -2 behaves like 2.
        /// </summary>
        private float _fadeDuration;
        
        private CanvasGroup _canvasGroup;

        private Coroutine _fadeRoutine;

        /// <summary>
        /// The same name is used to look up and to create the overlay, so fades that run while it
        /// exists reuse one canvas.
        /// </summary>
        private const string CANVASNAME = "FADECANVAS";
        /// <summary>
        /// Child name looked up under an existing canvas so its image can be recolored on reuse.
        /// </summary>
        private const string IMAGENAME = "FADEIMAGE";

        /// <summary>
        /// Set by the full-screen path; when it is true, a fade in ends by destroying the faded
        /// object.
        /// </summary>
        private bool destroyOnFadeIn = false;
        
        public override Deferred Run(CATContext context)
        {
            if (IsRunning)
                return base.Run(context);

            Deferred deferred = base.Run(context);

            _fadeDuration = Mathf.Abs(fadeDuration.GetValue(context));
            // Looked up before the branch; only the full-screen path uses the result, and the
            // window path overwrites it.
            GameObject win = GameObject.Find(CANVASNAME);
            GameObject img = null;
            if (window.type == CATargetType.None)
            {
                if (win != null)
                {
                    // An existing canvas is expected to hold a child with the IMAGENAME name.
                    img = win.transform.Find(IMAGENAME).gameObject;
                }

                if (win == null)
                {
                    // A new overlay gets a CanvasGroup, which is the component the coroutine
                    // fades.
                    win = new GameObject(CANVASNAME, typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler), typeof(CanvasGroup));
                    img = new GameObject(IMAGENAME, typeof(UnityEngine.UI.RawImage));
                    img.transform.SetParent(win.transform);
                    var canvas = win.GetComponent<Canvas>();
                    canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                    canvas.sortingOrder = sortingLayer.GetValue(context);
                    var imageTransform = img.GetComponent<RectTransform>();
                    // Anchors from 0 to 1 stretch the image over the whole canvas.
                    imageTransform.anchorMax = Vector2.one;
                    imageTransform.anchorMin = Vector2.zero;
                    imageTransform.anchoredPosition = Vector2.zero;
                }

                // Applied to found and new canvases alike, so the overlay survives scene loads
                // during a fade.
                GameObject.DontDestroyOnLoad(win);
                destroyOnFadeIn = true;
            }
            else
            {
                win = window.First(context);
                if (win == null)
                {
                    Debug.LogWarning("Could not find window to fade.");
                    // No coroutine is started on this path, so the fade never reaches its own Stop
                    // call.
                    return deferred;
                }
                
            }

            // A window target must carry a CanvasGroup, because the coroutine works on its alpha.
            _canvasGroup = win.GetComponent<CanvasGroup>();

            // img is set only on the full-screen path, so a window target keeps its own colors.
            if (img != null)
            {
                UnityEngine.UI.RawImage image = img.GetComponent<UnityEngine.UI.RawImage>();
                image.color = fadeColor.GetValue(context);
                image.texture = fadeTexture.GetValue(context);
            }

            _fadeRoutine = StartCoroutine(FadeCanvasGroup());

            return deferred;
        }

        public override bool Stop()
        {
            // Returns false without calling the base when the action is idle.
            if (!IsRunning)
                return false;
            // Stopping mid-fade leaves the alpha at its last value.
            if (_fadeRoutine != null)
                StopCoroutine(_fadeRoutine);
            return base.Stop();
        }

        public override List<ValidationResult> Validate()
        {
            List<ValidationResult> results = base.Validate();

            results.AddRange(ValidateField("window"));
            results.AddRange(ValidateField("fadeColor"));
            results.AddRange(ValidateField("fadeTexture"));
            results.AddRange(ValidateField("fadeDuration"));
            results.AddRange(ValidateField("sortingLayer"));

            return results;
        }

        private IEnumerator FadeCanvasGroup()
        {
            // Casting fadeType to int gives the starting alpha.
            _canvasGroup.alpha = (int) fadeType;
            if (_fadeDuration == 0)
            {
                // With zero duration the alpha flips at once through |a - 1|: 1 becomes 0 and 0
                // becomes 1.
                _canvasGroup.alpha = Mathf.Abs(_canvasGroup.alpha - 1);
            }
            else
            {
                float curvePos = 0f;
                while (curvePos < 1f)
                {
                    // Progress grows by frame time over duration, e.g. 2 s at 0.02 s per frame
                    // takes 100 frames; the last step can overshoot 1 before the loop exits.
                    curvePos += Time.deltaTime / _fadeDuration;
                    if (fadeType == FadeType.In)
                    {
                        // A fade in reads the curve backwards from 1 toward 0, while a fade out
                        // reads it forward.
                        _canvasGroup.alpha = curve.Evaluate(1f - curvePos);
                    }
                    else
                    {
                        _canvasGroup.alpha = curve.Evaluate(curvePos);
                    }
                    // Waits for the end of the frame, so one alpha step runs per rendered frame.
                    yield return new WaitForEndOfFrame();
                }
            }

            if (fadeType == FadeType.In && destroyOnFadeIn)
            {
                Object.Destroy(_canvasGroup.gameObject);
            }
            // Ends the action once the fade finishes; Stop then stops this same routine through
            // _fadeRoutine.
            Stop();
        }
    }
}
