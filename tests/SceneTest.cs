using System;
using System.IO;
using System.Linq;
using Teltevel.Example;
using UnityEngine;
using Xunit;

// The engine stand-in and the game's singletons are static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Teltevel.Tests
{
    /// <summary>
    /// Base of the tests that play through the example's scene: a fixed seed, preferences in a
    /// temporary file and the console captured, so the game's logs can be read.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected readonly StringWriter Log = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private readonly string prefsFile = Path.GetTempFileName();

        protected SceneTest()
        {
            PlayerPrefs.FilePath = prefsFile;
            Console.SetOut(Log);
        }

        protected GameScene Start(int seed = 1)
        {
            UnityEngine.Random.InitState(seed);
            var scene = GameScene.Build();
            scene.RunUntilIdle();
            return scene;
        }

        /// <summary>
        /// A command as the player types it, then frames until the game is idle.
        /// </summary>
        protected static void Do(GameScene scene, params string[] commands)
        {
            foreach (var command in commands)
            {
                Assert.True(scene.Execute(command), command);
                scene.RunUntilIdle();
            }
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineHost.Step(GameScene.FrameTime);
        }

        /// <summary>
        /// The face a die shows, read from its sprite ("Die4" is 4).
        /// </summary>
        protected static int Face(GameObject die) => die.GetComponent<SpriteRenderer>().sprite.name.Last() - '0';

        public void Dispose()
        {
            EngineHost.Unload();
            Console.SetOut(console);
            File.Delete(prefsFile);
        }
    }
}
