// Stand-in for the game's API: the XUi controller tree and the windows that the mod touches.
// The game builds the tree from window XML; here the host builds it in code.
using System.Collections.Generic;
using System.Linq;

public delegate void XUiEvent_OnPressEventHandler(XUiController _sender, int _mouseButton);

public delegate void XUiEvent_OnScrollEventHandler(XUiController _sender, float _delta);

public class XUiController
{
    public XUiController Parent;
    public readonly List<XUiController> Children = new List<XUiController>();
    public XUiView ViewComponent;
    public bool IsDirty;
    private XUi ownXui;
    private XUiWindowGroup ownWindowGroup;

    public event XUiEvent_OnPressEventHandler OnPress;
    public event XUiEvent_OnScrollEventHandler OnScroll;

    /// <summary>
    /// A controller shares the XUi and window group of its parent unless given its own.
    /// </summary>
    public XUi xui
    {
        get => ownXui ?? Parent?.xui;
        set => ownXui = value;
    }

    public XUiWindowGroup WindowGroup
    {
        get => ownWindowGroup ?? Parent?.WindowGroup;
        set => ownWindowGroup = value;
    }

    public T AddChild<T>(T _child) where T : XUiController
    {
        _child.Parent = this;
        Children.Add(_child);
        return _child;
    }

    public virtual void Init()
    {
        foreach (var child in Children)
        {
            child.Init();
        }
    }

    /// <summary>
    /// Called by the game's input on a click.
    /// </summary>
    public void Pressed(int _mouseButton) => OnPress?.Invoke(this, _mouseButton);

    /// <summary>
    /// Called by the game's input on a mouse wheel turn.
    /// </summary>
    public void Scrolled(float _delta) => OnScroll?.Invoke(this, _delta);

    internal IEnumerable<XUiController> Descendants() => Children.SelectMany(c => new[] { c }.Concat(c.Descendants()));

    public XUiController GetChildById(string _id) => Descendants().FirstOrDefault(c => c.ViewComponent?.ID == _id);

    public T GetChildByType<T>() where T : XUiController => Descendants().OfType<T>().FirstOrDefault();

    public T GetParentByType<T>() where T : XUiController
    {
        for (var c = Parent; c != null; c = c.Parent)
        {
            if (c is T found)
            {
                return found;
            }
        }
        return null;
    }

    public void SetAllChildrenDirty(bool _includeViewComponents)
    {
        foreach (var c in Descendants())
        {
            c.IsDirty = true;
        }
    }

    /// <summary>
    /// Only logs, and no binding values are re-read, unlike the game, which re-evaluates the
    /// controller's bindings.
    /// </summary>
    public void RefreshBindings(bool _forceAll)
    {
        Log.Out($"Bindings refreshed: {ViewComponent?.ID ?? GetType().Name}");
    }

    public void RefreshBindingsSelfAndChildren()
    {
        RefreshBindings(false);
        foreach (var c in Descendants())
        {
            c.RefreshBindings(false);
        }
    }
}

public class XUiView
{
    public string ID;
    public XUiController Controller;
}

public class XUiV_Button : XUiView
{
}

public class XUiWindowGroup
{
    public XUiController Controller;
}

public class XUi
{
    public LocalPlayerUI playerUI;
    public readonly Dictionary<string, XUiView> Windows = new Dictionary<string, XUiView>();

    public XUiView GetWindow(string _name) => Windows.TryGetValue(_name, out var w) ? w : null;
}

public class LocalPlayerUI
{
    public XUi xui;
    public EntityPlayerLocal entityPlayer;
    public GUIWindowManager windowManager = new GUIWindowManager();
    public NGUIWindowManager nguiWindowManager = new NGUIWindowManager();
}

public class GUIWindowManager
{
    /// <summary>
    /// Only logs: no window opens, and the modal and closing flags are ignored, while the game
    /// opens the named window if it is closed.
    /// </summary>
    public void OpenIfNotOpen(string _windowName, bool _modal, bool _bIsNotEscClosable, bool _bCloseAllOpenWindows)
    {
        Log.Out($"Window opened: {_windowName}");
    }
}

public class NGUIWindowManager
{
}

public class XUiC_SkillEntry : XUiController
{
    public ProgressionValue currentSkill;
}

public class XUiC_SkillAttributeLevel : XUiController
{
    public XUiV_Button btnBuy;
    public ProgressionValue CurrentSkill;
}

public class XUiC_SkillCraftingInfoEntry : XUiController
{
}

public class XUiC_SkillCraftingInfoWindow : XUiController
{
    private List<XUiC_SkillCraftingInfoEntry> levelEntries;
    public object SelectedData;
    public XUiC_SkillCraftingInfoEntry SelectedEntry;

    public override void Init()
    {
        base.Init();
        levelEntries = Descendants().OfType<XUiC_SkillCraftingInfoEntry>().ToList();
    }
}

public class XUiC_Paging : XUiController
{
    public void PageUp()
    {
        Log.Out("Page up");
    }

    public void PageDown()
    {
        Log.Out("Page down");
    }
}

public class XUiC_SkillWindowGroup : XUiController
{
    public override void Init()
    {
        base.Init();
    }

    public void OnOpen()
    {
        Log.Out("Skill window opened");
    }

    public void Update(float _dt)
    {
    }

    public void RefreshSkills()
    {
        Log.Out("Skill list refreshed");
    }
}

public class XUiC_SubtitlesDisplay : XUiController
{
    public static XUiC_SubtitlesDisplay GetInstance(XUi _xui) =>
        _xui.Windows.Values.Select(w => w.Controller as XUiC_SubtitlesDisplay ?? w.Controller?.GetChildByType<XUiC_SubtitlesDisplay>())
            .FirstOrDefault(d => d != null);

    public static void DisplaySubtitle(LocalPlayerUI ui, string speakerText, string contentText, float duration, bool centerAlign)
    {
        GetInstance(ui.xui)?.SetSubtitle(speakerText, contentText, duration, centerAlign);
    }

    public void SetSubtitle(string _speaker, string _content, float _duration, bool _centerAlign)
    {
        Log.Out($"Subtitle {_speaker}: {_content} for {_duration}s, centered {_centerAlign}");
    }
}

public class QuestEventManager
{
    public static readonly QuestEventManager Current = new QuestEventManager();

    public void SpendSkillPoint(ProgressionValue _skill)
    {
        Log.Out($"Skill point spent on {_skill.Name}");
    }
}

namespace Audio
{
    public static class Manager
    {
        /// <summary>
        /// Only logs the sound name: nothing plays, and the entity, delay, looping and uniqueness
        /// arguments have no effect, unlike the game's audio manager.
        /// </summary>
        public static void PlayInsidePlayerHead(string _soundName, int _entityId = -1, float _delay = 0f, bool _isLooping = false, bool _isUnique = false)
        {
            Log.Out($"Sound {_soundName}");
        }
    }
}
