// Stands in for the async-await helpers' AwaitExtensions: WrapErrors.
using System;
using System.Threading.Tasks;
using UnityEngine;

public static partial class AwaitExtensions
{
    public static async void WrapErrors(this Task task)
    {
        try
        {
            await task;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
