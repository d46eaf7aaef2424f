// Stands in for ILRuntime's sample adaptors and binders (MonoBehaviourAdapter, CoroutineAdapter, Vector3Binder, QuaternionBinder, Vector2Binder).
using System;
using System.Collections;
using ILRuntime.Runtime.Enviorment;

public class MonoBehaviourAdapter : CrossBindingAdaptor
{
    public override Type BaseCLRType
    {
        get { return typeof(UnityEngine.MonoBehaviour); }
    }
}

public class CoroutineAdapter : CrossBindingAdaptor
{
    public override Type BaseCLRType
    {
        get { return typeof(IEnumerator); }
    }
}

public class Vector3Binder : ValueTypeBinder
{
}

public class QuaternionBinder : ValueTypeBinder
{
}

public class Vector2Binder : ValueTypeBinder
{
}
