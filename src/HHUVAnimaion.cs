/*
 * Scrolls one material's texture offset from uvStart toward uvEnd at uvAnimationRate units per
 * second, and snaps each axis back to uvStart once it has covered the start-to-end distance. Awake
 * checks the renderer and material slot and computes per-axis durations. LateUpdate passes frame
 * time to OnUpdate, which scales it, advances the offset, wraps it through CalculateLoopUV and
 * writes it to the material. After maxDuration of accumulated time, a non-looping run raises the
 * finished event, deactivates and may destroy the object, while a looping run just restarts its
 * clock. Activation lives in the inherited bActivated flag and changes only through SetActivate.
 */
using UnityEngine;
using System;
using Telnolor.Engine.Effects;

/// <summary>
/// The HHU VA nimaion.
/// provide UI uv animation(TEXTURE_OFFSET)
/// 
/// offset : 0~1
/// this script scrolling from Start UV offset and << uvAnimationRate >> to End UV offset 
/// when the UV reached the End offset, it will start repeating again with same rate
/// you can not provide minus rate values
/// </summary>
public class HHUVAnimaion : NxEmitterBase 
{
    #region Public Properties
    /// <summary>
    /// Slot in the renderer's materials array that gets animated; Awake throws if the index is out
    /// of range or the slot is empty.
    /// </summary>
    [SerializeField]
    [Range(0, 3)]
    int materialIndex = 0;
    /// <summary>
    /// Shader texture property whose offset is written on every update.
    /// </summary>
    [SerializeField]
    [Tooltip("cannot be NULL")]
    string textureName = "_MainTex"; 
    [SerializeField]
    Vector2 uvStart = Vector2.zero;
    [SerializeField]
    Vector2 uvEnd = Vector2.zero;
    /// <summary>
    /// Offset change per second on each axis; an axis with rate 0 never moves and gets a duration
    /// of 0.
    /// </summary>
    [SerializeField]
    Vector2 uvAnimationRate = Vector2.zero;
    

    /// <summary>
    /// Current offset, kept here and pushed to the material rather than read back from it.
    /// </summary>
    private Vector2 mainTextureOffset = Vector2.zero;

    /// <summary>
    /// Number of start-to-end passes on X used to size maxDuration, where -1 counts as a single
    /// pass; Awake forces it to -1 when isLoop is set.
    /// </summary>
    [SerializeField]
    [Tooltip("-1 means infinite loop")]
    [Range(-1,100)]
    private int uvAnimXLoopCount = -1;

    [Range(-1,100)]
    [SerializeField]
    [Tooltip("-1 means infinite loop")]
    private int uvAnimYLoopCount = -1;

    /// <summary>
    /// When true the run never finishes: reaching maxDuration only resets the clock.
    /// </summary>
    [SerializeField]
    bool isLoop = false;


    #endregion

    #region private variables

    /// <summary>
    /// Seconds for one start-to-end pass, |uvEnd - uvStart| / |rate|; for example start 0, end 1
    /// and rate 0.5 give 2 s.
    /// </summary>
    private float uvAnimationXDuration = 0f;
    private float uvAnimationYDuration = 0f;

    /// <summary>
    /// Time after which a run ends: the larger of each axis's pass duration times its loop count,
    /// with -1 treated as 1. With X at 2 s and 3 loops, and Y at 5 s with -1, this is max(6, 5) = 6
    /// s.
    /// </summary>
    private float maxDuration = 0f;

    /// <summary>
    /// Dilated, unpaused seconds counted toward maxDuration; it returns to 0 at the end of a run
    /// and on Reset.
    /// </summary>
    private float accum = 0f;
    private bool bPaused = false;

    /// <summary>
    /// Remaining passes per axis. They are copied from the configured counts on Awake, Reset and
    /// activation, and each wrap takes one off until the count reaches 0.
    /// </summary>
    private int currentAnimXLoopCount;
    private int currentAnimYLoopCount;
    #endregion

    #region Override Properties

    public override bool loop
    {
        get { return isLoop; }
        set { isLoop = value; }
    }

    public override float duration
    {
        get { return maxDuration; }
    }

    public override bool isPaused
    {
        get { return bPaused; }
    }

    public override bool isPlaying
    {
        get { return bActivated; }
    }

    public override bool isStopped
    {
        get { return !bActivated; }
    }

    #endregion

    #region properties

    /// <summary>
    /// Returns null when there is no renderer, so every caller checks it before indexing.
    /// </summary>
    Material[] materials
    {
        get
        {
            if (renderer == null)
                return null;
            return renderer.materials;
        }
    }

    #endregion
    #region MonoBehabviour

    /// <summary>
    /// Fails fast with an exception when the renderer or the chosen material slot is missing. It
    /// then sets the offset to uvStart, so the first rendered frame already shows the start
    /// position.
    /// </summary>
    void Awake()
    {
        if (renderer == null || materials == null)
            throw new NullReferenceException();

        if (materialIndex < 0 || materials.Length <= materialIndex || materials[materialIndex] == null)
            throw new IndexOutOfRangeException();

        mainTextureOffset = uvStart;
        materials[materialIndex].SetTextureOffset(textureName, mainTextureOffset);

        // With isLoop the configured pass counts are overwritten for the object's lifetime, so
        // maxDuration then covers a single pass per axis.
        if (isLoop)
        {
            uvAnimXLoopCount = -1;
            uvAnimYLoopCount = -1;
        }

            

        // Durations are computed here so that duration is valid before activation; ActivateSystem
        // recomputes them the same way from the current settings.
        uvAnimationXDuration = uvAnimationRate.x != 0 ? Mathf.Abs(uvStart.x - uvEnd.x) / Mathf.Abs(uvAnimationRate.x) : 0f;
        uvAnimationYDuration = uvAnimationRate.y != 0 ? Mathf.Abs(uvStart.y - uvEnd.y) / Mathf.Abs(uvAnimationRate.y) : 0f;

        currentAnimXLoopCount = uvAnimXLoopCount;
        currentAnimYLoopCount = uvAnimYLoopCount;

        maxDuration = Mathf.Max(uvAnimationXDuration * (uvAnimXLoopCount >= 0 ? uvAnimXLoopCount : 1), uvAnimationYDuration * (uvAnimYLoopCount >= 0 ? uvAnimYLoopCount : 1));
    }

    /// <summary>
    /// Starts on its own only when the inherited bAutoActivate flag is set.
    /// </summary>
    void Start()
    {
        if (bAutoActivate)
            ActivateSystem();
    }

    /// <summary>
    /// Passes the raw frame delta; OnUpdate applies time dilation and pausing itself.
    /// </summary>
    void LateUpdate()
    {
        OnUpdate(Time.deltaTime);
    }

    #endregion

    #region Implementation for NxEmitterBase class

    public override void OnUpdate(float deltaTime)
    {
        // While inactive the offset stays wherever the last run left it.
        if (!bActivated)
            return;

        if (renderer == null || materials == null)
            return;
            
        // Scales time by the Owner's dilation when an Owner is set, otherwise by this emitter's
        // own; for example 0.02 s at dilation 2 advances 0.04 s.
        deltaTime = deltaTime * (Owner != null ? Owner.CustomTimeDilation : CustomTimeDilation);

        // While paused the step still runs with zero time, so the offset is rewritten unchanged
        // and accum does not grow.
        if (bPaused) 
            deltaTime = 0f;

        accum += deltaTime;

        mainTextureOffset += uvAnimationRate * deltaTime;

        CalculateLoopUV();

        // The wrapped offset is written before the end-of-run check, so the final frame of a run
        // is still rendered.
        materials[materialIndex].SetTextureOffset(textureName, mainTextureOffset);

        // With every rate at 0, maxDuration is 0 and a run ends on its first active frame.
        if (accum >= maxDuration)
        {
            accum = 0f;
            if (!isLoop)
            {
                RaiseSystemFinishedEvent();

                bPaused = false;
                bActivated = false;

                if (bAutoDestroy)
                {
                    // Unparenting first takes the object out of its parent's hierarchy at once,
                    // because Destroy only takes effect at the end of the frame.
                    transform.parent = null;
                    Destroy(gameObject);
                }
            }
            else
            {              
                materials[materialIndex].SetTextureOffset(textureName, mainTextureOffset);
                       
            }
        }
    }
           

    /// <summary>
    /// Wraps each moving axis on its own. Once the distance from uvStart reaches |uvEnd - uvStart|,
    /// the axis jumps back to uvStart and its remaining pass count drops by one, never below 0. The
    /// distance test ignores direction, and any overshoot is dropped rather than carried over: with
    /// start 0, end 0.5 and rate 1, an offset of 0.52 snaps to 0.
    /// </summary>
    void CalculateLoopUV()
    {
        if (uvAnimationRate.x != 0f)
        {
            if (Mathf.Abs(mainTextureOffset.x - uvStart.x) >= Mathf.Abs(uvEnd.x - uvStart.x))
            {
                mainTextureOffset.x = uvStart.x;
				
                if (currentAnimXLoopCount > 0) 
                {
                    currentAnimXLoopCount--;
                }
            }

            if (uvAnimXLoopCount != -1 && currentAnimXLoopCount < 0)
            {
                mainTextureOffset.x = uvStart.x;
            }
        }

        if (uvAnimationRate.y != 0f)
        {
            if (Mathf.Abs(mainTextureOffset.y - uvStart.y) >= Mathf.Abs(uvEnd.y - uvStart.y))
            {
                mainTextureOffset.y = uvStart.y;

                if (currentAnimYLoopCount > 0)
                {
                    currentAnimYLoopCount--;
                }
            }

            if (uvAnimYLoopCount != -1 && currentAnimYLoopCount < 0)
            {
                mainTextureOffset.y = uvStart.y;
            }
        }
    }

    /// <summary>
    /// Stops the emitter and rewinds the clock, pause state, time dilation, offset and pass counts.
    /// Unlike Awake, it writes to the material only when the slot is valid and never throws.
    /// </summary>
    public override void Reset()
    {
        startSizeMultiplier = 1f;
        accum = 0f;
        bPaused = false;

        bActivated = false;

        CustomTimeDilation = 1f;
        mainTextureOffset.Set(uvStart.x, uvStart.y);

        currentAnimXLoopCount = uvAnimXLoopCount;
        currentAnimYLoopCount = uvAnimYLoopCount;

        if (materials != null && materialIndex >= 0 && materials.Length > materialIndex && materials[materialIndex] != null)
            materials[materialIndex].SetTextureOffset(textureName, mainTextureOffset);
    }

    /// <summary>
    /// Does nothing when already active or when the material slot is unusable, so a running
    /// animation is not rewound. Otherwise it puts the offset back at uvStart and recomputes
    /// durations from the current settings.
    /// </summary>
    public override void ActivateSystem()
    {
        if (SetActivate(true))
        {
            mainTextureOffset.Set(uvStart.x, uvStart.y);

            if (materials != null)
                materials[materialIndex].SetTextureOffset(textureName, mainTextureOffset);

            uvAnimationXDuration = uvAnimationRate.x != 0 ? Mathf.Abs(uvStart.x - uvEnd.x) / Mathf.Abs(uvAnimationRate.x) : 0f;
            uvAnimationYDuration = uvAnimationRate.y != 0 ? Mathf.Abs(uvStart.y - uvEnd.y) / Mathf.Abs(uvAnimationRate.y) : 0f;

            currentAnimXLoopCount = uvAnimXLoopCount;
            currentAnimYLoopCount = uvAnimYLoopCount;

            maxDuration = Mathf.Max(uvAnimationXDuration * (uvAnimXLoopCount >= 0 ? uvAnimXLoopCount : 1), uvAnimationYDuration * (uvAnimYLoopCount >= 0 ? uvAnimYLoopCount : 1));
        }
    }

    /// <summary>
    /// Pausing only sets the flag; OnUpdate then feeds zero time, so the offset holds.
    /// </summary>
    public override void PauseSystem()
    {
        if (IsActive && !bPaused)
        {
            bPaused = true;
        }
    }

    public override void ResumeSystem()
    {
        if (IsActive && bPaused)
        {
            bPaused = false;
        }
    }

    /// <summary>
    /// Only clears the active flag: the offset stays where it stopped and no finished event is
    /// raised.
    /// </summary>
    public override void DeactivateSystem()
    {
        if (SetActivate(false))
        {
        }
    }

    #endregion

    #region private methods
    /// <summary>
    /// Returns true only when the material slot is usable and the flag actually changed, which lets
    /// callers run their setup once per transition.
    /// </summary>
    bool SetActivate(bool bActivate)
    {
        if (renderer == null || materials == null || materialIndex < 0 || materials.Length <= materialIndex || materials[materialIndex] == null)
            return false;

        if (bActivated == bActivate)
            return false;           

        bActivated = bActivate;

        return true;
    }

    #endregion

}
