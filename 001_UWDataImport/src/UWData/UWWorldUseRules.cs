namespace UWDataImport.UWData
{
//
// What using a world object among those which carry no use or trap type of their own does at all in the
// engine — reading the bytes did not reveal this, so it is a table here
//
public static class UWWorldUseRules
{
	//
	// The message number that goes with LightsOnlyEquipped
	//
	public const int LightsOnlyEquippedMessage = 124;

	//
	// What an object is, first among the world effects
	//
	public enum Effect
	{
		None,

		Gravestone,

		//
		// Fountain and well are the same thing as far as the engine knows.
		//
		Fountain,

		SilverTree,

		Cauldron,
		Shrine,

		//
		// The lever and the teleport stone fire the trap named by their own use mode.
		//
		UseModeFromWorld,

		//
		// Spills a container of what it holds.
		//
		Spill,

		//
		// Lights, which only work when equipped.
		//
		LightsOnlyEquipped,
		GlowingRock,
		BurningIncense,
	}

	//
	// Whether an object's use or trap trigger fires before its class handling: not for containers
	//
	public static bool UseTriggerFiresFirst (int piObjectId, UWObject.ObjectCategoryEnum peCategory)
	{
		// Both tests must fail before the trigger fires first: the object is not a world container
		// by id, and its category is not Containers.
		return !UWObjectMechanics.IsWorldContainer (piObjectId) && peCategory != UWObject.ObjectCategoryEnum.Containers;
	}

	//
	// What using the object does
	//
	public static Effect Classify (int piObjectId, UWObject.ObjectCategoryEnum peCategory)
	{
		switch (piObjectId)
		{
			case 357:                   //Gravestone
				return Effect.Gravestone;

			case 302:                   //Fountain
			case 457:                   //Well, which the engine recognises the same way
				return Effect.Fountain;

			case 458:                   //Silver tree
				return Effect.SilverTree;

			case 303:                   //Cauldron
				return Effect.Cauldron;

			case 343:                   //Shrine
				return Effect.Shrine;

			case 215:                   //Lever
			case 216:                   //Teleport stone
				return Effect.UseModeFromWorld;

			case 347:                   //Tankard
			case 349:                   //The unopened verberlock tube, which the engine spills the same way
				return Effect.Spill;

			case 297:                   //Glowing rock
				return Effect.GlowingRock;

			case 277:                   //Burning incense
				return Effect.BurningIncense;
		}

		// The ids above are checked first, so a listed object keeps its own effect even in the
		// Containers category.
		if (peCategory == UWObject.ObjectCategoryEnum.Containers)
			return Effect.Spill;

		// Lights come after containers, so a light in the Containers category spills instead.
		if (UWObjectMechanics.IsUnlitLight (piObjectId) || UWObjectMechanics.IsLitLight (piObjectId))
			return Effect.LightsOnlyEquipped;

		return Effect.None;
	}
}

}
