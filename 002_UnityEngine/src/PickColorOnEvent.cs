/*
 * When its event fires, opens a colour picker prefab under the UI canvas, seeded with
 * InitialColor. When the picker sends "ColorPicked", the chosen colour is dispatched as this
 * component's event data and passed to OnColorPicked, and then the picker instance is destroyed.
 */
using UnityEngine;
using UEAT;

public class PickColorOnEvent : OnEvent {
    public ColorPropertyDelegate InitialColor = new ColorPropertyDelegate();

    public GameObject ColorPickerPrefab;

    private GameObject PrefabInstance;

    public ColorUnityEvent OnColorPicked = new ColorUnityEvent();

    public override void Awake() {
        base.Awake();
        DelayedDispatch = true;
    }

    public override void Start() {
        base.Start();
    }

    public override void OnEventFunc(EventData data) {
        // Only one picker exists at a time: any previous instance is destroyed before a new one is
        // made and connected.
        if (PrefabInstance) {
            PrefabInstance.Destroy();
        }

        PrefabInstance = Instantiate(ColorPickerPrefab, GameGlobals.Instance.UICanvas.transform);
        var picker = PrefabInstance.GetComponentInChildren<ColorSaturationBrightnessPicker>();
        var color = InitialColor.GetValue();
        picker.RGBColor = color;

        EventSystem.Connect(PrefabInstance, "ColorPicked", OnColorPickedEvent);
    }

    public void OnColorPickedEvent(EventData data) {
        var color = PrefabInstance.GetComponentInChildren<ColorSaturationBrightnessPicker>().GetColor();
        Data = new EventData<Color>(color);
        DispatchEvent();
        OnColorPicked.Invoke(color);
        PrefabInstance.Destroy();
    }
}
