// Stand-in for the NGUI widget kit: only the widgets and members the game's code calls.
// The host (or a test) delivers NGUI's messages with GameObject.SendMessage ("OnClick", "OnPress").
using UnityEngine;

public class UILabel : Component
{
    public string text;
}

public class UISlider : Component
{
    public float value;
}

public class UITexture : Component
{
}

public class UIInput : Component
{
    public string value;
}

public class UIButton : Component
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClickDelegate;

    private void OnClick()
    {
        if (onClickDelegate != null) onClickDelegate(gameObject);
    }
}

public static class NGUITools
{
    public static void SetActive(Component widget, bool state)
    {
        widget.gameObject.SetActive(state);
    }
}

/// <summary>Stand-in for the inspector attribute that routes a serialized field through its property.</summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class SetPropertyAttribute : PropertyAttribute
{
    public readonly string Name;

    public SetPropertyAttribute(string name)
    {
        Name = name;
    }
}
