using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// The images of the open tool's components. An image is saved in a tool file as PNG bytes
    /// under the component's key; images read with the same content are one instance, and each has
    /// a name ("Image1", "Image2", ... in the order they became known) by which the tool
    /// specification and the image editors refer to it. Clear forgets them all, before another tool
    /// is read.
    /// </summary>
    public sealed class ImageRepository
    {
        public static readonly ImageRepository Singleton = new ImageRepository();

        private readonly Dictionary<string, Image> _imagesByContent = new Dictionary<string, Image>();
        private readonly Dictionary<Image, string> _names = new Dictionary<Image, string>();

        private ImageRepository()
        {
        }

        /// <summary>
        /// Stores the image (or its absence) under the key.
        /// </summary>
        public void SerializeImage(Image image, string key, SerializationInfo info, StreamingContext context)
        {
            info.AddValue(key, image == null ? null : ToBytes(image), typeof(byte[]));
            if (image != null)
            {
                Add(image);
            }
        }

        /// <summary>
        /// The image stored under the key: the repository's instance of it, or null when none was
        /// stored.
        /// </summary>
        public Image DeserializeImage(string key, SerializationInfo info, StreamingContext context)
        {
            byte[] bytes = (byte[])info.GetValue(key, typeof(byte[]));
            if (bytes == null)
            {
                return null;
            }
            string content = Hash(bytes);
            Image image;
            if (!_imagesByContent.TryGetValue(content, out image))
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    // Bitmap keeps the stream it was made from; a copy is independent of it.
                    using (Image read = Image.FromStream(stream))
                    {
                        image = new Bitmap(read);
                    }
                }
                Register(content, image);
            }
            return image;
        }

        /// <summary>
        /// The name of the image, which becomes known to the repository if it was not; null for no
        /// image.
        /// </summary>
        public string GetName(Image image)
        {
            if (image == null)
            {
                return null;
            }
            return Add(image);
        }

        public void Clear()
        {
            _imagesByContent.Clear();
            _names.Clear();
        }

        private string Add(Image image)
        {
            string name;
            if (_names.TryGetValue(image, out name))
            {
                return name;
            }
            string content = Hash(ToBytes(image));
            Image known;
            if (_imagesByContent.TryGetValue(content, out known))
            {
                name = _names[known];
                _names[image] = name;
                return name;
            }
            return Register(content, image);
        }

        private string Register(string content, Image image)
        {
            string name = "Image" + (_imagesByContent.Count + 1);
            _imagesByContent[content] = image;
            _names[image] = name;
            return name;
        }

        private static byte[] ToBytes(Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        private static string Hash(byte[] bytes)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return string.Concat(sha.ComputeHash(bytes).Select(b => b.ToString("x2")));
            }
        }
    }
}
