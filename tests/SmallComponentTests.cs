/*
 * Builds a bare scene by hand to check several small components in one run. It covers hiding the
 * cursor, an arms camera that copies the main camera's field of view, and a rotation copier with
 * its X axis turned off. It also checks a task executor limited to two tasks per frame.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SmallComponentTests
    {
        [Fact]
        public void CursorArmsCameraRotationCopyAndTasks()
        {
            Harness.Scene(Example.Scenes.Login);
            var host = new GameObject("Host");
            var executor = host.AddComponent<TaskExecutorScript>();
            // Two tasks per frame: the first frame runs task one and the throwing task (ran = 1),
            // the second runs two more (3), the third the last one (4). The exception must not
            // stop later tasks.
            executor.MaxTaskAtRun = 2;
            host.AddComponent<HideMouse>();
            var main = new GameObject("Main");
            main.AddComponent<Camera>();
            var arms = new GameObject("Arms").AddComponent<ArmsCameraScript>();
            arms.gameObject.AddComponent<Camera>();
            arms.MainCamera = main.transform;
            var copy = new GameObject("Copy").AddComponent<SameLocalRotationThat>();
            copy.SameThat = main.transform;
            // With X off, the copy keeps its own X of 5 and takes Y 20 and Z 30 from the main
            // camera.
            copy.X = false;
            copy.transform.localEulerAngles = new Vector3(5, 0, 0);
            Harness.Frames(1);
            Assert.False(Screen.showCursor);

            main.camera.fieldOfView = 40;
            main.transform.localEulerAngles = new Vector3(10, 20, 30);
            int ran = 0;
            TaskExecutorScript.ScheduleTask(() => ran++);
            TaskExecutorScript.ScheduleTask(() => { throw new System.InvalidOperationException(); });
            TaskExecutorScript.ScheduleTask(() => ran++);
            TaskExecutorScript.ScheduleTask(() => ran++);
            TaskExecutorScript.ScheduleTask(() => ran++);
            Harness.Frames(1);
            Assert.Equal(40, arms.camera.fieldOfView);
            Assert.Equal(new Vector3(5, 20, 30), copy.transform.localEulerAngles);
            Assert.Equal(1, ran);
            Harness.Frames(1);
            Assert.Equal(3, ran);
            Harness.Frames(1);
            Assert.Equal(4, ran);
        }
    }
}
