/// <summary>
/// Empty public class; it declares no members, state or behaviour.
/// </summary>
public class SSIP {}
