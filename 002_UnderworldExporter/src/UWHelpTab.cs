using UnityEngine;
using UWDataImport.UWData;


/// <summary>
/// A page of the help screen. Each tab declares its identity and title, writes its contents on
/// request, and may capture keyboard input while it's showing.
/// </summary>
public abstract class UWHelpTab
{
    /// <summary>Vertical spacing between entries.</summary>
    protected const float EntrySpacing = 8f;

    /// <summary>The help context of the current DrawKit pass.</summary>
    protected UWHelpContext mOContext;

    /// <summary>The tab's identity.</summary>
    public abstract UWHelpTabId Id
    {
        get;
    }

    /// <summary>Key of the page's title, for the switcher's label.</summary>
    public abstract string TitleId
    {
        get;
    }

    /// <summary>Whether the window hands keys to the tab instead of handling them itself.</summary>
    public virtual bool CapturesKeys
    {
        get
        {
            return false; // Most tabs are pure reading matter.
        }
    }

    /// <summary>
    /// Whether the page scrolls.
    /// </summary>
    public virtual bool Scrolls
    {
        get
        {
            return true;
        }
    }

    /// <summary>The page's scroll position.</summary>
    public Vector2 Scroll
    {
        get;
        set;
    }

    /// <summary>The height of the content laid out in the kit.</summary>
    public float KitContentHeight
    {
        get;
        set;
    }

    /// <summary>Set on showing: every tab starts at the top.</summary>
    public virtual void OnShown()
    {
        // Every showing starts at the top, whatever the last scroll was.
        Scroll = Vector2.zero;
    }

    /// <summary>
    /// Composes the page into the kit. Dispatches to OnDrawKit, which by default dispatches to OnFlow.
    /// </summary>
    public void DrawKit(UWHelpContext pOContext, UWHelpKitFlow pOFlow)
    {
        // Stored before dispatch so overrides can read the context while composing.
        mOContext = pOContext;
        OnDrawKit(pOFlow);
    }

    /// <summary>
    /// Composes the page into the kit; the default writes the page's flow.
    /// </summary>
    protected virtual void OnDrawKit(UWHelpKitFlow pOFlow)
    {
        // UWHelpKitFlow is handed on as the IUWHelpFlow the page writes into.
        OnFlow(pOFlow);
    }

    /// <summary>
    /// Writes the page into the given flow.
    /// </summary>
    protected virtual void OnFlow(IUWHelpFlow pOFlow)
    {
    }

    /// <summary>Called when the tab is hidden.</summary>
    public virtual void OnHidden()
    {
    }

    /// <summary>The data import; null outside a level.</summary>
    protected static UWDataImport.DataImport fData()
    {
        // Outside a level there is no loader, so callers must handle null.
        UWLevelLoader lOLevelLoader = UWScene.LevelLoader;
        if (lOLevelLoader == null)
        {
            return null;
        }

        return lOLevelLoader.UWDataImporter;
    }
}
