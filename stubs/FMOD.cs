// Stand-in for FMOD's Unity integration and Studio API, written from the scripts' calls. It plays no
// sound: it keeps what was asked, so that the host can show it.
using System.Collections.Generic;

namespace FMODUnity
{
    /// <summary>
    /// Stand-in's own record of an event instance: its event path, whether it plays and was released,
    /// its parameters.
    /// </summary>
    public class EventRecord
    {
        public string Path;
        public bool Playing;
        public bool Released;
        public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
    }

    public static class RuntimeManager
    {
        public static readonly List<EventRecord> Instances = new List<EventRecord>();
        public static readonly List<string> OneShots = new List<string>();

        public static FMOD.Studio.System StudioSystem { get; } = new FMOD.Studio.System();

        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            var record = new EventRecord { Path = path };
            Instances.Add(record);
            return new FMOD.Studio.EventInstance(record);
        }

        public static void PlayOneShot(string path)
        {
            OneShots.Add(path);
        }

        internal static void Clear()
        {
            Instances.Clear();
            OneShots.Clear();
            StudioSystem.Parameters.Clear();
        }
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    /// <summary>
    /// A handle, as in FMOD: one never created does nothing.
    /// </summary>
    public struct EventInstance
    {
        private readonly FMODUnity.EventRecord record;

        internal EventInstance(FMODUnity.EventRecord record)
        {
            this.record = record;
        }

        public void start()
        {
            this.record?.Playing = true;
        }

        public void stop(STOP_MODE mode)
        {
            this.record?.Playing = false;
            this.Drop();
        }

        public void release()
        {
            this.record?.Released = true;
            this.Drop();
        }

        /// <summary>
        /// As in FMOD, a released instance is gone once it has stopped.
        /// </summary>
        private void Drop()
        {
            if (this.record is { Released: true, Playing: false })
            {
                FMODUnity.RuntimeManager.Instances.Remove(this.record);
            }
        }

        public void setParameterByName(string name, float value)
        {
            this.record?.Parameters[name] = value;
        }
    }

    public class System
    {
        /// <summary>
        /// Stand-in's own record of the global parameters.
        /// </summary>
        public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();

        public void setParameterByName(string name, float value)
        {
            this.Parameters[name] = value;
        }
    }
}
