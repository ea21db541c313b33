/// <summary>
/// Declares only an empty constructor and keeps no state.
/// </summary>
public class GraphService
{
    public GraphService()
    {
    }
}
