using UnityEngine;

/// <summary>
/// HotFixILRunTime names InteractionWrap, its InteractionGroup and OnTouchEventHandle only in delegate registrations.
/// </summary>
public class InteractionWrap
{
    public class InteractionGroup
    {
    }
}

public delegate void OnTouchEventHandle(GameObject listener, object args, object[] param);
