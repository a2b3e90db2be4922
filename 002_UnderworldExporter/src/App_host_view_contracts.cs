/*
 * Declares interfaces only, with no behavior of their own: art lookups for the modern HUD,
 * closable panels, minimap pictures, help-page rows, conversation choice rows, and a chain of
 * combat hosts. The combat contracts stack, because IUWMissileHost extends IUWMeleeHost and
 * IUWLookHost extends both. A single look-host implementation therefore has to supply every look,
 * missile and melee member.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;
public interface IUWModernArt
{
	UnityEngine.Texture2D HealthFlask {get;}
	UnityEngine.Texture2D ManaFlask {get;}
	UnityEngine.Texture2D PowerGem {get;}
	bool TryGetWeapon(out UWModernWeaponFrame pOFrame);
	UWModernVitalsArt BuildVitalsArt(bool pbGemApart);
	UnityEngine.Texture2D Crosshair(bool pbLocked);
	UnityEngine.Texture2D Compass(int piStep, bool pbFreed);
	UnityEngine.Sprite ViewPicture {get;}
	int FigureBody {get;}
	int FigureVersion {get;}
	int FigureLegsDrop {get;}
	UWDataImport.UWData.UWTexture FigureSource(UWModernFigurePiece pePiece);
	UnityEngine.Texture2D FigureTexture(UWModernFigurePiece pePiece);
	UnityEngine.Sprite DragonSprite(int piIndex);
}
public interface IUWModernClosable
{
	bool IsClosable {get;}
	void Close();
}
public interface IUWMinimapPictures
{
	bool TryGetPlayerPixel(out Vector2 pOPixel);
	Texture2D BuildTiles(bool pbPlayerMark);
	Rect TilesRect {get;}
	Texture2D GetParchment();
	List<UWAutomapPictures.Note> GetNotes();
}
/// <summary>
/// IUWMeleeHost also comes in through IUWMissileHost. C# merges the repeated base into one set of
/// members, so an implementer writes each melee member once.
/// </summary>
public interface IUWLookHost : IUWMissileHost, IUWMeleeHost
{
	void AddLookLine(string psLine);
	string GetGeneralMessage(int piIndex);
	/// <summary>
	/// Because of params, callers can pass any number of leading strings after the text, including
	/// none, and the array is then empty.
	/// </summary>
	void ShowPagedText(string psText, params string[] psLeading);
}
public interface IUWMissileHost : IUWMeleeHost
{
	void AimMissile(int piSpeedByte, out int piHeading, out int piPitch);
	void AddGeneralMessage(int piIndex);
	void ReportSpellHit(UWEntityInfo pOTarget, UWDamageable pODamageable, Vector3 pOPoint);
	int GetThrownMissileBaseDamage(int piObjectId);
	int GetThrownMissileDamageType(int piObjectId);
}
public interface IUWMeleeHost
{
	DataImport GameData {get;}
	UWLevelLoader LevelLoader {get;}
	CharacterController MeleeController {get;}
	Transform MeleeFacing {get;}
	Camera MeleeCamera {get;}
	float AttackRange {get;}
	Ray InteractionRay();
	bool MeleeByHitArea {get;}
	UWPlayerVitals MeleeVitals {get;}
	int MeleeFeetZPos {get;}
	UWInventoryModel MeleeInventory {get;}
	int MeleeAttackBonus {get;}
	int PoisonWeaponShare {get;}
	void AddMessage(string psMessage);
	void EquipmentWorn();
	/// <summary>
	/// The signature matches MonoBehaviour.StartCoroutine(IEnumerator), so a MonoBehaviour
	/// implementer satisfies this member with its inherited method.
	/// </summary>
	Coroutine StartCoroutine(System.Collections.IEnumerator pOWork);
	bool ShowsFoeCondition {get;}
	void ShowFoeCondition(int piHitPoints, int piTableHitPoints, string psName);
	void WeaponPowerOnHit(int piPower, UWEntityInfo pOTarget, int piDamageDone);
}
public interface IUWHelpFlow
{
	void Line(string psText, UWHelpLookEnum peLook);
	void Space(float pfUnits);
	void StatRow(string psLabel, string psValue);
	bool Fold(string psText);
	bool RuneRow(System.Collections.Generic.IReadOnlyList<UnityEngine.Texture2D> pOIcons, string psText, bool pbClickable);
	void KeyRow(string psKeys, string psText);
	void GlyphRow(System.Collections.Generic.IReadOnlyList<UnityEngine.Texture2D> pOGlyphs, string psText);
}
public interface IUWConversationChoiceRows
{
	void GetChoiceRects(List<Rect> pORects);
	int ChoiceAt(Vector2 pOPointer);
}
