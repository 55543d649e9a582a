using System;
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.FSharp.Core;

namespace Caddis {
  /// <summary>Read/write of settings and token under the Caddis state folder.</summary>
  [Serializable()]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
  public partial class SettingsStore {
    /// <summary>The default state folder: a Caddis folder within SpecialFolder.ApplicationData.</summary>
    public static string DefaultFolder {
      // SpecialFolderOption.Create makes the ApplicationData folder if it is missing; the Caddis
      // folder below it is only made on the first write.
      get { return global::System.IO.Path.Combine(global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.ApplicationData, global::System.Environment.SpecialFolderOption.Create), "Caddis"); }
    }
    internal string folder;
    internal global::Caddis.CaddisSettings defaults;
    internal string settingsPath;
    internal string tokenPath;
    internal string instancesFolder;

    /// <summary>The settings file path.</summary>
    public string SettingsPath {
      get { return this.settingsPath; }
    }

    /// <summary>The token file path.</summary>
    public string TokenPath {
      get { return this.tokenPath; }
    }

    /// <summary>The state folder.</summary>
    public string Folder {
      get { return this.folder; }
    }

    /// <summary>The folder holding per-client instance settings.</summary>
    public string InstancesFolder {
      get { return this.instancesFolder; }
    }

    /// <summary>Read settings, missing keys defaulted; write the defaults if no file exists. Any failure yields the defaults.</summary>
    public global::Caddis.CaddisSettings Load() {
      try {
        if (File.Exists(this.settingsPath)) {
          string text = File.ReadAllText(this.settingsPath);
          // Keys missing from the file take their values from the defaults.
          return CaddisSettingsModule.ofJson(this.defaults, Json.parse(text));
        }
        else {
          // The first load writes the defaults, so the file exists to be edited.
          this.Save(this.defaults);
          return this.defaults;
        }
      }
      catch (System.Exception) {
        // A read, parse or write failure is not reported: the caller gets the defaults and the
        // file stays as it is.
        return this.defaults;
      }
    }

    /// <summary>Write settings with no BOM.</summary>
    public void Save(global::Caddis.CaddisSettings s) {
      System.IO.Directory.CreateDirectory(this.folder);
      string text = Json.toText(CaddisSettingsModule.toJson(s));
      File.WriteAllText(this.settingsPath, text);
    }

    /// <summary>Write a new token and return it.</summary>
    public string NewToken() {
      return this.writeToken(true);
    }

    internal void restrictToUser(string path) {
      // On Windows the file keeps what it inherits from its folder; elsewhere a failure to change
      // the mode is ignored.
      if (!global::System.OperatingSystem.IsWindows()) {
        try {
          File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        catch (System.Exception) {
        }
      }
    }

    internal FileStream createNew(string path) {
      FileStreamOptions options = new global::System.IO.FileStreamOptions();
      // CreateNew throws IOException when the file exists, so a token is never written into an
      // existing file.
      options.Mode = global::System.IO.FileMode.CreateNew;
      options.Access = global::System.IO.FileAccess.Write;
      options.Share = global::System.IO.FileShare.None;
      if (!global::System.OperatingSystem.IsWindows()) {
        // The mode is set as the file is created, before any bytes are written.
        options.UnixCreateMode = new System.Nullable<UnixFileMode>(UnixFileMode.UserRead | UnixFileMode.UserWrite);
      }
      return new System.IO.FileStream(path, options);
    }
  }
}
