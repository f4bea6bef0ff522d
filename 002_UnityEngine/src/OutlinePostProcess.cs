/*
 * Acts as an image effect on its camera. Start creates four disabled child cameras that copy the
 * main camera, each culling a single layer: outline, post-outline, lighting and character.
 * OnRenderImage renders them by hand into pooled textures and composites them in a fixed order:
 * scene copy, lighting, outline, post-outline layer, optional blur, then characters on top. A
 * static dictionary moves objects onto the outline layer and remembers their old layers. The
 * lighting colour can be set directly, from a hex string, by a tween, or from a stored variable
 * when a room loads. Resolution changes are broadcast as ResolutionChanged events.
 */
using System.Collections.Generic;
using ActionSystem;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Yarn;

[ExecuteInEditMode]
public class OutlinePostProcess : MonoBehaviour
{
    public Shader postOutlineShader;
    public Shader _lightingShader;
    public Material _alphaBlendMaterial;
    public Color outlineColor = Color.cyan;
    public float blurIntensity = 1.0f;
    public Color _lightingColor = new Color(0f, 0f, 0f, 0.75f);

    private Camera _attachedCamera;
    private Camera _outlineCamera;
    private Camera _postOutlineCamera;
    private Camera _lightingCamera;
    private Camera _characterCamera;

    private Material _outlineMaterial;
    private Material _lightingMaterial;

    private Blur _blurComp;

    /// <summary>
    /// These hold layer indices from NameToLayer, not bit masks; the Configure methods turn them
    /// into masks with 1 &lt;&lt; index.
    /// </summary>
    private static int _outlineLayerMask;
    private static int _lightingLayerMask;
    private static int _postOutlineLayerMask;
    private static int _characterLayerMask;

    private RenderTexture _tempTexture;

    public RenderTexture TestTex;

    private Integer2 _lastResolution;

    private Color _defaultLightingColor;

    /// <summary>
    /// Maps each outlined object to the layer it had before, so removal can restore it.
    /// </summary>
    private static Dictionary<GameObject, int> OutlinedObjects = new Dictionary<GameObject, int>();

    public bool BlurEnabled => BlurIterations > 0 || BlurSpread > 0;
    public float BlurIterations { get; set; }
    public float BlurSpread { get; set; }
    public string LightingColorString
    {
        set
        {
            // Adds a missing '#', so "ff8800" parses as "#ff8800".
            if (!string.IsNullOrEmpty(value) && value[0] != '#')
            {  
                value = $"#{value}";
            }
            // A string that is not a colour leaves the current colour in place.
            if (ColorUtility.TryParseHtmlString(value, out Color parsedColor))
            {
                _lightingColor = parsedColor;
                UpdateMaterials();
            }
        }
    }

    public Color LightingColor
    {
        get
        {
            return _lightingColor;
        }
        set
        {
            // An unchanged value skips the material update.
            if (_lightingColor == value) return;

            _lightingColor = value;
            UpdateMaterials();
        }
    }

    private void Awake()
    {
        _defaultLightingColor = LightingColor;
        Game.GameSession.Connect("PreRoomLoaded", OnPreRoomLoaded);
    }

    private void Start() 
    {
        // Layers are resolved before UpdateCameras, because each camera's culling mask is built
        // from them.
        _outlineLayerMask = LayerMask.NameToLayer("Outline");
        _postOutlineLayerMask = LayerMask.NameToLayer("PostOutline");
        _lightingLayerMask = LayerMask.NameToLayer("Lighting");
        _characterLayerMask = PoseManager.Instance.CharacterLayer;

        _attachedCamera = GetComponent<Camera>();

        _outlineCamera = new GameObject("OutlineCamera").AddComponent<Camera>();
        _outlineCamera.transform.parent = transform;
        _postOutlineCamera = new GameObject("PostOutlineCamera").AddComponent<Camera>();
        _postOutlineCamera.transform.parent = transform;
        _lightingCamera = new GameObject("LightingCamera").AddComponent<Camera>();
        _lightingCamera.transform.parent = transform;
        _characterCamera = new GameObject("CharacterCamera").AddComponent<Camera>();
        _characterCamera.transform.parent = transform;

        _outlineMaterial = new Material(postOutlineShader);
        _outlineMaterial.EnableKeyword("OUTLINE_ONLY");

        _lightingMaterial = new Material(_lightingShader);


        GetOutlineLayerObjects();
        UpdateMaterials();
        UpdateCameras();

        _tempTexture = new RenderTexture(_outlineCamera.pixelWidth, _outlineCamera.pixelHeight, 0, RenderTextureFormat.ARGB32);
        _tempTexture.Create();

        Vector2Int currentRes = new Vector2Int(_tempTexture.width, _tempTexture.height);
        _lastResolution = (Integer2)currentRes;
        // Sends the first event with the same size as both previous and new resolution.
        Game.GameSession.DispatchEvent("ResolutionChanged", new ResolutionEventData(currentRes, currentRes));


        _blurComp = gameObject.GetOrAddComponent<Blur>();
        // Disabled so it does not process the image itself; only its material is used by the blur
        // pass below.
        _blurComp.enabled = false;
    }

    public void LerpLightingColor(Color targetColor, float duration = 0.5f)
    {
        var actions = this.GetActions();

        // Tweens LightingColor through its property setter, so each step pushes the colour to the
        // lighting material.
        var prop = ActionSystem.Action.Property(actions, this.GetProperty(o => o.LightingColor), targetColor, duration, Ease.Linear);

        gameObject.CallFunctionNextFrame(() =>
        {
            MultiEventRoutine.Create(Game.GameSession, new Events[] {"LineStarted"}, () =>
            {
                // A tween still running when LineStarted is dispatched jumps straight to its
                // target colour.
                if (prop == null || prop.IsCompleted())
                {
                    return;
                }

                prop.InstantComplete();
            }, mode: MultiEventRoutine.DispatchMode.AllEvents);
        });
    }

    private void OnPreRoomLoaded(EventData obj)
    {
        var color = GameGlobals.Instance.CurrentLightingColor;
        // Unlike LightingColorString, no '#' is added here, so the stored value must already be a
        // form TryParseHtmlString accepts; otherwise the globals' colour is used.
        if (VariableStorage.TryGetVariable("LightingColor", out Value value))
        {
            if (ColorUtility.TryParseHtmlString(value.AsString, out Color parsedColor))
            {
                color = parsedColor;
            }
        }

        LightingColor = color;
    }

    public static void AddOutlinedObject(GameObject obj) 
    {
        // A repeat call returns here, so the stored layer stays the original one rather than the
        // outline layer.
        if (OutlinedObjects.ContainsKey(obj)) return;

        OutlinedObjects.Add(obj, obj.layer);
        obj.layer = OutlinePostProcess._outlineLayerMask;
    }

    public static void RemoveOutlinedObject(GameObject obj) 
    {
        if (!OutlinedObjects.TryGetValue(obj, out int layer)) return;

        OutlinedObjects.Remove(obj);
        obj.layer = layer;
    }

    /// <summary>
    /// Registers objects already placed on the outline layer in the scene; their stored layer is
    /// the outline layer itself, so removing them leaves them there.
    /// </summary>
    private void GetOutlineLayerObjects()
    {
        var gamesObjects = (GameObject[])UnityEngine.Object.FindObjectsOfType(typeof(GameObject));

        for (int i = 0; i < gamesObjects.Length; ++i)
        {
            var obj = gamesObjects[i];

            // An object already listed keeps the layer stored for it, e.g. when a second camera starts.
            if (obj.layer != _outlineLayerMask || OutlinedObjects.ContainsKey(obj))
            {
                continue;
            }

            OutlinedObjects.Add(obj, obj.layer);
        }
    }

    private void OnValidate()
    {
        // Before Start has run, the materials and cameras are null and both calls do nothing.
        UpdateMaterials();
        UpdateCameras(); 
    }

    private void UpdateCameras()
    {
        if (_postOutlineCamera)
        {
            ConfigurePostOutlineCamera();
        }

        if (_outlineCamera)
        {
            ConfigureOutlineCamera();
        }

        if (_lightingCamera)
        {
            ConfigureLightingCamera();
        }

        if (_characterCamera)
        {
            ConfigureCharacterCamera();
        }
    }

    private void UpdateMaterials()
    {
        if (_outlineMaterial)
        {
            _outlineMaterial.SetColor("_OutlineColor", outlineColor);
            _outlineMaterial.SetFloat("_BlurIntensity", blurIntensity);
        }

        if (_lightingMaterial)
        {
            _lightingMaterial.SetColor("_LightingColor", _lightingColor);
        }
    }

    private RenderTexture AllocateTempRenderTexture(int width, int height, int depth = 24)
    {
        return RenderTexture.GetTemporary(width, height, depth, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // The real target is kept aside; all passes draw into a pooled copy of source and are
        // copied out at the end.
        var backTexture = destination;

        destination = AllocateTempRenderTexture(source.width, source.height);

        Graphics.Blit(source, destination);

        if (_lastResolution.x != source.width || _lastResolution.y != source.height)
        {
            // Keeps the post-outline camera's aspect matched to the main camera when the render
            // size changes.
            _postOutlineCamera.aspect = _attachedCamera.aspect;

            Vector2Int prevRes = new Vector2Int(_lastResolution.x, _lastResolution.y);
            Vector2Int currentRes = new Vector2Int(source.width, source.height);

            _lastResolution = (Integer2)currentRes;
            Game.GameSession.DispatchEvent("ResolutionChanged", new ResolutionEventData(prevRes, currentRes));            
        }

        var lightingOn = _lightingColor.a > 0 && WorldManager.Instance.LightingOn && RoomLoader.CurrentRoom != null && RoomLoader.CurrentRoom.AffectedByLighting;

        // lighting
        if (lightingOn)
        {
            _tempTexture = AllocateTempRenderTexture(source.width, source.height);

            if (!_tempTexture.IsCreated())
            {
                _tempTexture.Create();
            }

            // The post-outline layer is rendered into its own cleared texture here so it can be
            // blended over the lit image afterwards.
            _postOutlineCamera.clearFlags = CameraClearFlags.Color;
            _postOutlineCamera.backgroundColor = Color.clear;
            _postOutlineCamera.targetTexture = _tempTexture;
            _postOutlineCamera.Render();

            // Source was already copied into destination, so the lighting camera reuses it as its
            // target; the result is then drawn onto destination through the lighting material.
            _lightingCamera.targetTexture = source;
            _lightingCamera.Render();

            Graphics.Blit(source, destination, _lightingMaterial);
        }

        // The outline pass runs only with registered objects, no room loading, and a quality
        // setting other than None.
        if(OutlinedObjects.Count > 0 && !RoomManager.IsRoomBeingLoaded && GraphicsSettings.Instance.MaximumOutlineRes != GraphicsSettings.PostProcessQuality.None)
        {
            //Get best resolution for the outline pass
            Vector2Int bestRes = GraphicsSettings.GetBestOutlineResolution();

            // Allocate new temporary texture and render the outline object layer
            RenderTexture temp = AllocateTempRenderTexture(bestRes.x, bestRes.y);
            _outlineCamera.targetTexture = temp;
            _outlineCamera.Render();

            Graphics.Blit(_outlineCamera.targetTexture, destination, _outlineMaterial);

            RenderTexture.ReleaseTemporary(temp);
        }

        if (lightingOn)
        {
            // Lays the post-outline layer, saved before lighting, back on top with alpha blending,
            // then returns its texture to the pool.
            Graphics.Blit(_tempTexture, destination, _alphaBlendMaterial);

            RenderTexture.ReleaseTemporary(_tempTexture);
        }
        else
        {
            // Without lighting, the post-outline layer is drawn straight onto destination with no
            // clear, over what is already there.
            _postOutlineCamera.clearFlags = CameraClearFlags.Nothing;
            _postOutlineCamera.targetTexture = destination;
            _postOutlineCamera.Render();
        }

        if (BlurEnabled)
        {
            Blur.RenderWithParams(destination, destination, _blurComp.material, BlurIterations, BlurSpread);
        }


        // The character layer is drawn last, without clearing, so it sits above the outline and is
        // not blurred.
        _characterCamera.targetTexture = destination;
        _characterCamera.Render();

        Graphics.Blit(destination, backTexture);
        RenderTexture.ReleaseTemporary(destination);
    }

    private void DefaultEffectConfiguration(Camera cam)
    {
        // Disabled so these cameras draw only when Render is called from OnRenderImage; CopyFrom
        // matches the main camera's view and projection.
        cam.enabled = false;
        cam.CopyFrom(_attachedCamera);
        cam.clearFlags = CameraClearFlags.Color;
        cam.backgroundColor = Color.clear;
        cam.rect = new Rect(0f, 0f, 1f, 1f);
    }

    private void ConfigurePostOutlineCamera()
    {
        DefaultEffectConfiguration(_postOutlineCamera);

        _postOutlineCamera.cullingMask = 1 << _postOutlineLayerMask;
    }

    private void ConfigureOutlineCamera()
    {
        DefaultEffectConfiguration(_outlineCamera);

        _outlineCamera.cullingMask = 1 << _outlineLayerMask;
    }

    private void ConfigureLightingCamera()
    {
        DefaultEffectConfiguration(_lightingCamera);
        _lightingCamera.cullingMask = 1 << _lightingLayerMask;
    }

    private void ConfigureCharacterCamera()
    {
        DefaultEffectConfiguration(_characterCamera);
        _characterCamera.clearFlags = CameraClearFlags.Nothing;
        _characterCamera.cullingMask = 1 << _characterLayerMask;
    }
}
