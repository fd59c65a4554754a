/*
 * The host program: does Unity's part and no more. It takes a game folder (laid out like Unity's
 * project, with Assets/Resources/ANovel/data), creates the GameObject holding ANovelController,
 * runs frames at 60 a second and feeds the stand-in's input from standard input, one command a
 * line (see README.md). It prints the stand-in's text picture on "print" and at the end.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using ANovel;

class Program
{
    /// <summary>
    /// Reads the arguments: --editor and --mobile set Application flags, and any other argument
    /// becomes the game folder, with the last one winning and "game" as the default.
    /// </summary>
    static void Main(string[] args)
    {
        string game = "game";
        foreach (string arg in args)
        {
            if (arg == "--editor")
            {
                Application.isEditor = true;
            }
            else if (arg == "--mobile")
            {
                Application.isMobilePlatform = true;
            }
            else
            {
                game = arg;
            }
        }
        // Example: "game\" becomes the full path with forward slashes and no trailing slash, plus
        // "/Assets". Both paths are assigned before the controller component is added below.
        Application.dataPath = Path.GetFullPath(game).Replace('\\', '/').TrimEnd('/') + "/Assets";
        Application.persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ANovel");

        // The component is not kept here; the loop below reaches it only through Host.
        new GameObject("ANovel").AddComponent<ANovelController>();

        string command;
        while ((command = Console.ReadLine()) != null)
        {
            // Splits on spaces and drops empty entries, so "key  Space" gives "key" and "Space".
            // Blank lines and lines starting with # are skipped.
            string[] w = command.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#"))
            {
                continue;
            }
            // Most commands set input and then run one frame. hold, release and print run no
            // frame, so a held key takes effect on the next command that does. A missing argument
            // or an unparsable number throws, and nothing here catches it.
            switch (w[0])
            {
                case "click":
                    Host.MouseDown(0);
                    Host.Frame();
                    break;
                case "rclick":
                    Host.MouseDown(1);
                    Host.Frame();
                    break;
                case "key":
                    Host.KeyDown(key(w[1]));
                    Host.Frame();
                    break;
                case "hold":
                    Host.KeyHold(key(w[1]), true);
                    break;
                case "release":
                    Host.KeyHold(key(w[1]), false);
                    break;
                case "wheel":
                    Host.Wheel(number(w[1]));
                    Host.Frame();
                    break;
                case "touch":
                    // touch N [dx dy] creates N touches, each lasting one frame. Only when both dx
                    // and dy are given is the phase Moved with that delta. Example: "touch 1 10"
                    // stays Stationary with a zero delta.
                    Touch[] touches = new Touch[int.Parse(w[1])];
                    for (int i = 0; i < touches.Length; i++)
                    {
                        touches[i].deltaTime = 1f / Host.frameRate;
                        touches[i].phase = w.Length > 3 ? TouchPhase.Moved : TouchPhase.Stationary;
                        touches[i].deltaPosition = w.Length > 3 ? new Vector2(number(w[2]), number(w[3])) : Vector2.zero;
                    }
                    Host.Touches(touches);
                    Host.Frame();
                    break;
                case "run":
                    // Runs N frames; N of zero or less runs none.
                    for (int i = int.Parse(w[1]); i > 0; i--)
                    {
                        Host.Frame();
                    }
                    break;
                case "print":
                    Console.Write(Host.Picture());
                    break;
                default:
                    Console.Error.WriteLine("unknown command: " + command);
                    break;
            }
        }
        Console.Write(Host.Picture());
    }

    static KeyCode key(string name)
    {
        // Case-insensitive enum lookup, so "space" matches KeyCode.Space; an unknown name throws
        // ArgumentException.
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    static float number(string text)
    {
        // The invariant culture makes "0.5" parse the same under any system locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
