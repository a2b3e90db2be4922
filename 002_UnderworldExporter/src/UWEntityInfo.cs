using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// What a spawned body in the level is: the object it shows (null for the level's own geometry),
/// the name looking at it gives, and what it can be used for - picked up, opened as a door, looked
/// through as a window. Set by the spawner as it builds the body.
/// </summary>
public sealed class UWEntityInfo : MonoBehaviour
{
    /// <summary>The object this body shows; null for a wall, floor or other geometry.</summary>
    public UWObject ObjectData;

    /// <summary>The name looking at it gives: the object's name, or the texture's for geometry.</summary>
    public string Description;

    /// <summary>The description is shown as it is, not made into a look sentence (wall writing, a book's title).</summary>
    public bool ShowDescriptionVerbatim;

    /// <summary>The description is a texture's (a wall, a floor, a plate), not the object's name.</summary>
    public bool NamedByTexture;

    public bool CanBePickedUp;

    /// <summary>A door or a portcullis: its UWDoor sits on this body or above it.</summary>
    public bool IsDoor;

    /// <summary>Drawn as a 3-D model rather than a sprite.</summary>
    public bool IsModel;

    /// <summary>A window the classic interface shows a picture through.</summary>
    public bool IsWindow;

    /// <summary>The chained captive who answers only to her name.</summary>
    public bool IsChainedPrincess;

    /// <summary>The whole this body is a part of (a door's frame, a bridge's span); null for a whole.</summary>
    public UWEntityInfo PartOf;
}
