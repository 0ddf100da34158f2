/*
 * Runs delegates on Unity's main thread. Other code calls ScheduleTask to enqueue, and Update
 * dequeues up to MaxTaskAtRun of them each frame under the same lock. The static queue, lock and
 * limits are created in Start. Before that, ScheduleTask throws inside its try, and the task is
 * only logged and lost.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate void Task();

public class TaskExecutorScript : MonoBehaviour
{
    public int MaxTask = 100000;
    public int MaxTaskAtRun = 1000;

    private static int _maxTask;
    private static int _maxTaskAtRun;
    private static Queue<Task> _taskQueue;
    private static object _queueLock;

    void Start()
    {
        _taskQueue = new Queue<Task>();
        _queueLock = new object();

        _maxTask = MaxTask;
        _maxTaskAtRun = MaxTaskAtRun;
    }
    
    void Update()
    {
        try
        {
            lock (_queueLock)
            {
                // Runs in FIFO order. An exception from a task ends this frame's batch, and the
                // remaining tasks stay queued for the next frame.
                for (int i = _maxTaskAtRun; _taskQueue.Count > 0 && i > 0; i--)
                {
                    _taskQueue.Dequeue()();
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("TaskExecutorScript>Update (): " + ex);
        }
    }

    /*
        Static
    */

    public static void ScheduleTask(Task newTask)
    {
        try
        {
            lock (_queueLock)
            {
                // The check uses <=, so the queue can reach MaxTask + 1 entries. For example, with
                // 100000, a task is still accepted at a count of 100000. Tasks past that limit are
                // dropped without a log.
                if (_taskQueue.Count <= _maxTask)
                    _taskQueue.Enqueue(newTask);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("ScheduleTask(Task newTask): " + ex);
        }
    }
}
