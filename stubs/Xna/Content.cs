// Stand-in for XNA Framework 3.1 content loading: assets are read from plain files under the
// content root instead of compiled .xnb files.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager : IDisposable
    {
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        /// <summary>
        /// Loads the file whose name is the asset name with any extension, matched without regard
        /// to case, with '\' as a folder separator.
        /// </summary>
        public T Load<T>(string assetName)
        {
            // Nothing is cached in this stub: each call reads the file again and returns a new
            // object, while XNA's ContentManager returns the same instance for an asset name it
            // has already loaded.
            string path = FindFile(assetName);
            if (path == null)
                throw new ContentLoadException("File not found: " + assetName);

            object asset;
            if (typeof(T) == typeof(Texture2D))
                asset = LoadPng(path);
            else if (typeof(T) == typeof(SpriteFont))
            {
                XElement description = XDocument.Load(path).Descendants("Asset").First();
                asset = new SpriteFont((float)description.Element("Size"), (float)description.Element("Spacing"));
            }
            else if (typeof(T) == typeof(Effect))
                asset = new Effect();
            else if (typeof(T) == typeof(Model))
                asset = new Model(File.ReadAllLines(path).Where(line => line.Trim().Length > 0)
                    .Select(line => new ModelMesh(line.Trim())).ToList());
            else
                throw new ContentLoadException("Cannot load " + typeof(T).Name + ": " + assetName);
            return (T)asset;
        }

        private string FindFile(string assetName)
        {
            string folder = Path.Combine(StorageContainer.TitleLocation, RootDirectory);
            string[] parts = assetName.Split('\\', '/');
            for (int i = 0; i < parts.Length - 1 && folder != null; i++)
            {
                string part = parts[i];
                folder = Directory.Exists(folder)
                    ? Directory.GetDirectories(folder).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase))
                    : null;
            }
            if (folder == null || !Directory.Exists(folder))
                return null;
            string name = parts[parts.Length - 1];
            return Directory.GetFiles(folder).FirstOrDefault(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A texture of the PNG's size, read from its header; the picture itself is not decoded.
        /// </summary>
        private static Texture2D LoadPng(string path)
        {
            byte[] header = new byte[24];
            using (FileStream stream = File.OpenRead(path))
                stream.ReadExactly(header);
            int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
            int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
            return new Texture2D(width, height);
        }

        /// <summary>
        /// Empty in this stub; XNA's Unload disposes the assets this manager loaded and forgets
        /// them.
        /// </summary>
        public void Unload() { }

        public void Dispose() { }
    }
}
