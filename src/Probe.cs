using System;
using System.IO;
using System.Text;
using UnityEngine;

// Passes messages on to Unity's debug log and writes them to a log file.
// Does not at the moment actually implement ILogHandler,
// see also: http://docs.unity3d.com/ScriptReference/ILogHandler.html
public class Probe : MonoBehaviour
{
    // File path is Application.persistentDataPath + kLogFileName
    const string kLogFileName = "/Probe.txt";
    /// <summary>
    /// Log, Error and Assert write through this instance, so Awake must have run before they are
    /// called.
    /// </summary>
    static Probe m_instance;
    TextWriter m_log;

    // Start with a new log file each session:
    void Awake ()
    {
        m_instance = this;
        // Passing false truncates any existing file, and the file is written as UTF-8.
        m_log = new StreamWriter (Application.persistentDataPath + kLogFileName,
                                  false, System.Text.Encoding.UTF8);
    }
   
    void OnDestroy ()
    {
        if (m_log != null) {
            m_log.Close ();
            m_log = null;
        }
    }
    
    // If the comparison fails, passes format and arguments on to Error.
    public static void Assert(bool comparison, object rawFormat, params object [] args) {
        if (!comparison) {
            Error (rawFormat, args);
        }
    }

    // Writes the formatted text and a timestamp to the log file,
    // then passes the formatted text on to Unity's Debug.LogError.
    public static void Error(object rawFormat, params object[] args)
    {
        string format = rawFormat.ToString ();
        var text = string.Format(format, args);
        m_instance.m_log.WriteLine (DateTime.Now.ToString () + ">>> " + text);
        // Flushing after each line keeps the file complete even if the process stops abruptly.
        m_instance.m_log.Flush ();
        Debug.LogError(text);
    }

    // Writes the formatted text and a timestamp to the log file,
    // then passes the formatted text on to Unity's Debug.Log.
    public static void Log(object rawFormat, params object[] args)
    {
        string format = rawFormat.ToString ();
        var text = string.Format(format, args);
        m_instance.m_log.WriteLine (DateTime.Now.ToString () + "  : " + text);
        m_instance.m_log.Flush ();
        Debug.Log(text);
    }
}
