using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Caddis {
  public partial class SettingsStore {
    /// <summary>The store in the default state folder.</summary>
    public SettingsStore() : this(DefaultFolder) {
    }

    /// <summary>The store in <paramref name="folder"/>: settings.json, the token file and the instances folder.</summary>
    public SettingsStore(string folder) {
      this.folder = folder;
      this.defaults = CaddisSettingsModule.defaults;
      this.settingsPath = Path.Combine(folder, "settings.json");
      this.tokenPath = Path.Combine(folder, "token");
      this.instancesFolder = Path.Combine(folder, "instances");
    }

    /// <summary>The bearer token; a new one is written when there is none.</summary>
    public string ReadToken() {
      if (File.Exists(this.tokenPath)) {
        // Surrounding whitespace, such as a trailing newline left by an editor, is dropped, and a
        // file that trims to nothing counts as having no token.
        string token = File.ReadAllText(this.tokenPath).Trim();
        if (token.Length > 0) {
          return token;
        }
      }
      return this.writeToken(true);
    }

    /// <summary>Writes a new random token to a file only the user can read; <paramref name="replace"/> replaces an existing one.</summary>
    internal string writeToken(bool replace) {
      Directory.CreateDirectory(this.folder);
      // The old file has to go first, because createNew refuses a path that already exists.
      if (replace && File.Exists(this.tokenPath)) {
        File.Delete(this.tokenPath);
      }
      // 32 random bytes give a token of 64 lowercase hex characters.
      string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
      using (FileStream stream = this.createNew(this.tokenPath)) {
        byte[] bytes = Encoding.UTF8.GetBytes(token);
        stream.Write(bytes, 0, bytes.Length);
      }
      this.restrictToUser(this.tokenPath);
      return token;
    }
  }
}
