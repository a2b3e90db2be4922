/// <summary>The command a classic click runs in (Interaction.CommandMode): none, or what the last command icon or key chose.</summary>
public enum UWCommandMode
{
    None,
    Look,
    Talk,
    Grab,
    Use,
    Select,
    Attack,
    Travel,
    /// <summary>The red-cross modes: a flask clicked for the vitality, and the two inspection modes.</summary>
    VitalityFlasks,
    Experiment,
    Observation,

    /// <summary>Picking up, as the drag names it.</summary>
    GET = Grab,
}
