// Stand-in for the game's interface, which cannot be had here: the HUD's elements laid out as
// in the game on a 1920x1080 canvas, and the open flags of chat, console and menus, which the
// host sets.
using TMPro;
using UnityEngine;

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_rootObject;
    public TMP_Text m_healthText;
    public RectTransform m_healthPanel, m_foodBarRoot, m_gpRoot, m_staminaBar2Root;
    public GameObject m_actionBarRoot;

    private void Awake()
    {
        instance = this;
        m_rootObject = new GameObject("hudroot", typeof(RectTransform));
        m_rootObject.transform.SetParent(transform, false);
        ((RectTransform)m_rootObject.transform).sizeDelta = new Vector2(1920f, 1080f);

        // Bottom-left corners in canvas units from the centre, placed as in the game.
        m_healthPanel = Element("healthpanel", -930f, -520f, 90f, 220f);
        m_foodBarRoot = Element("foodbar", -835f, -520f, 50f, 150f);
        m_gpRoot = Element("GuardianPower", -930f, -290f, 64f, 64f);
        m_staminaBar2Root = Element("staminapanel", -200f, -480f, 400f, 24f);
        m_actionBarRoot = Element("HotKeyBar", -930f, 440f, 600f, 80f).gameObject;
    }

    private RectTransform Element(string name, float x, float y, float width, float height)
    {
        RectTransform r = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        r.SetParent(m_rootObject.transform, false);
        r.pivot = Vector2.zero;
        r.localPosition = new Vector3(x, y, 0f);
        r.sizeDelta = new Vector2(width, height);
        return r;
    }
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Chat
{
    public static Chat instance;
    public bool m_focused;
    public bool HasFocus() => m_focused;
}

public class Console { public static bool m_visible; public static bool IsVisible() => m_visible; }
public class TextInput { public static bool m_visible; public static bool IsVisible() => m_visible; }
public class Menu { public static bool m_visible; public static bool IsVisible() => m_visible; }
public class InventoryGui { public static bool m_visible; public static bool IsVisible() => m_visible; }
public class Minimap { public static bool m_open; public static bool IsOpen() => m_open; }
public class StoreGui { public static bool m_visible; public static bool IsVisible() => m_visible; }
