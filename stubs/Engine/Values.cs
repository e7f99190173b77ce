// Stand-in for the Unity engine's value types and small services (vectors, colours, rects, maths,
// time, screen, logging, application, player prefs, system info, screenshots, input, camera, 2D
// ray casts, particles and sound). The engine is not rebuilt: each holds only what the game's
// scripts and the example host call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Num = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static implicit operator Num.Vector3(Vector3 v) => new Num.Vector3(v.x, v.y, v.z);
        public static explicit operator Vector3(Num.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        internal Num.Quaternion value;
        internal Quaternion(Num.Quaternion value) { this.value = value; }
        public static Quaternion identity => new Quaternion(Num.Quaternion.Identity);
        const float Radians = MathF.PI / 180;
        /// <summary>Z, then X, then Y, as the engine turns.</summary>
        public static Quaternion Euler(float x, float y, float z)
            => new Quaternion(Num.Quaternion.CreateFromYawPitchRoll(y * Radians, x * Radians, z * Radians));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.value * b.value);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
        public Vector2 position => new Vector2(x, y);
        public Vector2 size => new Vector2(width, height);
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
        public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public override bool Equals(object o) => o is Rect r && r == this;
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);
        public override string ToString() => $"({x:F0},{y:F0} {width:F0}x{height:F0})";
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Atan(float f) => MathF.Atan(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => MathF.Min(a, b);
    }

    public static class Time
    {
        public static float time, deltaTime;
        public static float fixedDeltaTime = 0.02f;
    }

    /// <summary>Size and safe area of the screen, set by the host.</summary>
    public static class Screen
    {
        public static int width = 720, height = 1280;
        public static Rect safeArea = new Rect(0, 0, 720, 1280);
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            string line = message?.ToString();
            Engine.Printed.Add(line);
            Console.WriteLine(line);
        }
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogError(object message) => Log("ERROR " + message);
    }

    public enum SystemLanguage { ChineseSimplified, ChineseTraditional, English }
    public enum RuntimePlatform { Android, IPhonePlayer, OSXPlayer }

    public static class Application
    {
        /// <summary>The folder named by GAME_DATA, else "data" under the working folder.</summary>
        public static readonly string persistentDataPath = Directory.CreateDirectory(
            Environment.GetEnvironmentVariable("GAME_DATA") ?? Path.Combine(Environment.CurrentDirectory, "data")).FullName;
        public static string productName = "RabbitPuzzle";
        public static string identifier = "com.example.rabbitpuzzle";
        /// <summary>
        /// Always Android in this stub, unlike Unity, which reports the platform the player runs
        /// on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;

        /// <summary>From the environment's language: zh_CN, zh_TW and zh_HK are Chinese, else English.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string language = new[] { "LC_ALL", "LC_MESSAGES", "LANG" }.Select(Environment.GetEnvironmentVariable)
                    .FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? "";
                if (language.StartsWith("zh_CN")) return SystemLanguage.ChineseSimplified;
                if (language.StartsWith("zh_TW") || language.StartsWith("zh_HK")) return SystemLanguage.ChineseTraditional;
                return SystemLanguage.English;
            }
        }

        /// <summary>
        /// Only logs the URL in this stub, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("open URL: " + url);
    }

    /// <summary>Kept in a file in the data folder, so that it lasts from one start to the next.</summary>
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static readonly Dictionary<string, string> values = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();

        public static string GetString(string key) => values.TryGetValue(key, out string value) ? value : "";
        /// <summary>
        /// Writes the file at once on each set in this stub, unlike Unity, which keeps changes in
        /// memory until PlayerPrefs.Save or quitting.
        /// </summary>
        public static void SetString(string key, string value) { values[key] = value; Save(); }
        public static void DeleteAll() { values.Clear(); Save(); }
        static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(values));
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
        /// <summary>Steady for the machine: a hash of its id.</summary>
        public static readonly string deviceUniqueIdentifier = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(
            System.Text.Encoding.UTF8.GetBytes(File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName))).ToLowerInvariant();
    }

    /// <summary>No renderer is rebuilt: a screenshot is a blank PNG of the screen's size.</summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            var rows = new MemoryStream();
            using (var zlib = new System.IO.Compression.ZLibStream(rows, System.IO.Compression.CompressionLevel.Fastest, true))
            {
                byte[] row = Enumerable.Repeat((byte)255, Screen.width + 1).ToArray();
                row[0] = 0;
                for (int y = 0; y < Screen.height; y++) zlib.Write(row);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, Screen.width);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), Screen.height);
            header[8] = 8;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", rows.ToArray());
            Chunk(png, "IEND", new byte[0]);
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename), png.ToArray());
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var number = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(typed);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
            png.Write(number);
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>The touch that the host feeds for the frame.</summary>
    public static class Input
    {
        internal static Touch? touch;
        public static int touchCount => touch.HasValue ? 1 : 0;
        /// <summary>
        /// Ignores the index and returns the one fed touch in this stub, unlike Unity, which throws
        /// for an index outside the touch count.
        /// </summary>
        public static Touch GetTouch(int index) => touch.Value;
    }

    /// <summary>The UI is drawn over the screen, so world units are screen pixels.</summary>
    public class Camera : Behaviour
    {
        static Camera mainCamera;
        /// <summary>
        /// Creates a camera on first use in this stub, unlike Unity, which returns the first
        /// enabled camera tagged MainCamera, or null if there is none.
        /// </summary>
        public static Camera main => mainCamera ??= GameObject.Prefab("Main Camera").AddComponent<Camera>();
        /// <summary>
        /// Returns the screen point unchanged, unlike Unity, where ScreenToWorldPoint maps the
        /// point through the camera's projection and position.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class Collider2D : Behaviour { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics2D
    {
        /// <summary>Hits the topmost active object with a Collider2D whose rect holds the point.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            Collider2D top = Engine.Objects().Select(g => g.GetComponent<Collider2D>())
                .LastOrDefault(c => c != null && c.enabled && c.transform.ScreenRect.Contains(origin));
            return new RaycastHit2D { collider = top, point = origin };
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        /// <summary>
        /// Only sets the flag in this stub, unlike Unity, which also starts emitting particles.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>A blank placeholder with a name.</summary>
    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        /// <summary>
        /// Only logs the clip's name in this stub, unlike Unity, which plays the clip.
        /// </summary>
        public void Play() => Debug.Log("sound: " + clip?.name);
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
