// Stands in for Unity's navigation API (the engine is not available here): with no baked navmesh, a path is the straight line.
namespace UnityEngine;

public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

public sealed class NavMeshPath
{
    private Vector3[] m_Corners = new Vector3[0];

    public NavMeshPath() { }

    public Vector3[] corners { get { return m_Corners; } }
    public NavMeshPathStatus status { get; private set; } = NavMeshPathStatus.PathInvalid;

    public void ClearCorners()
    {
        m_Corners = new Vector3[0];
        status = NavMeshPathStatus.PathInvalid;
    }

    internal void SetStraight(Vector3 from, Vector3 to)
    {
        m_Corners = new[] { from, to };
        status = NavMeshPathStatus.PathComplete;
    }
}

public sealed class NavMeshAgent : Behaviour
{
    public NavMeshAgent() { }

    // The path from the agent's position to the target: here straight, so always complete.
    public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
    {
        if (path == null) return false;
        path.SetStraight(transform.position, targetPosition);
        return true;
    }

    public bool Warp(Vector3 newPosition)
    {
        transform.position = newPosition;
        return true;
    }
}
