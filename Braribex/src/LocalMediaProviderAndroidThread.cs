/*
 * Runs each assigned action on its own new thread. A static lock is shared by all instances, so
 * only one action runs at a time, and null actions are skipped.
 */
using System;
using System.Threading;
using Braribex.ViveToolkit;
using UnityEngine;

public class LocalMediaProviderAndroidThread
{
    private static readonly object _locker = new object();

    public LocalMediaProviderAndroidThread()
    {
    }

    public void AssignTask(Action p_task)
    {
        var t = new Thread(() => Execute(p_task));
        t.Start();
    }

    private void Execute(Action p_task)
    {
        lock (_locker)
        {
            if (null != p_task)
            {
                p_task();
            }
        }
    }
}
