//THIS IS A GENERATED FILE - DO NOT MODIFY
internal class PriveTecKierowcy_ProcessedByFody
{
    /// <summary>
    /// These are version strings the weaver stamps in to record which tools processed the assembly.
    /// </summary>
    internal const string FodyVersion = "6.9.1.0";

    internal const string Costura = "6.0.0";
}
