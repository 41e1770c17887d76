/*
 * Saves and loads objects and images in the application's isolated storage. Objects go through
 * DataContractSerializer, so T must be serializable by it, and Retrieve must use the same T that
 * Store wrote. Textures are written as JPEG and read back through Texture2D.FromStream. Every
 * method runs under the same static lock, so calls from different threads take turns on the store.
 * Missing files and read failures give default(T) or null instead of throwing.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JalvoLor.Storage
{
    public static class IsolatedStorageCacheManager
    {
        private static object lockObject = new Object();

        public static void Store<T>(string filename, T obj)
        {
            lock (lockObject)
            {
                var isf = IsolatedStorageFile.GetUserStoreForApplication();

                // FileMode.Create replaces any existing file, so an older, longer entry leaves no
                // trailing bytes behind the new data.
                using (var isfs = isf.OpenFile(filename, FileMode.Create))
                {
					var ser = new DataContractSerializer(typeof(T));

					ser.WriteObject(isfs, obj);
                }
            }
        }

        public static T Retrieve<T>(string filename)
        {
            lock (lockObject)
            {
                T obj = default(T);
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();

                // A missing file skips straight to the return below with default(T), e.g. null for
                // a class type.
                if (isf.FileExists(filename))
                {
                    using (var isfs = isf.OpenFile(filename, FileMode.Open))
                    {
						var ser = new DataContractSerializer(typeof(T));

                        // Any deserialization error, such as a file written for another type, is
                        // swallowed and yields default(T), the same result as a missing file, so
                        // callers cannot tell the two apart.
                        try
                        {
							obj = (T)ser.ReadObject(isfs);
                        }
                        catch
                        {
                            return default(T);
                        }

                        
                    }
                }

                return obj;
            }
        }

        public static void Texture2DAsJpeg(string fileName, Texture2D texture)
        {
            lock (lockObject)
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                using (IsolatedStorageFileStream isfs = isf.OpenFile(fileName, FileMode.Create))
                {
                    // Saved at the texture's own size; JPEG is lossy and has no alpha channel, so
                    // a reloaded image may differ from the original and transparency is lost.
                    texture.SaveAsJpeg(isfs, texture.Width, texture.Height);
                }
            }
        }

        public static Texture2D GetTexture2DFromFile(string fileName, GraphicsDevice graphicsDevice)
        {
            lock (lockObject)
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                if (isf.FileExists(fileName))
                {
                    using (IsolatedStorageFileStream istm = isf.OpenFile(fileName, FileMode.Open))
                    {
                        try
                        {
                            // Decoding errors give null, as does a missing file, so a null result
                            // means the image must be obtained again.
                            return Texture2D.FromStream(graphicsDevice, istm);
                        }
                        catch
                        {
                            return null;
                        }

                        
                    }
                }
                return null;
            }
        }

        public static Texture2D GetTexture2DFromFile(string fileName, int width, int height, bool crop, GraphicsDevice graphicsDevice)
        {
            lock (lockObject)
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                if (isf.FileExists(fileName))
                {
                    using (IsolatedStorageFileStream istm = isf.OpenFile(fileName, FileMode.Open))
                    {
                        try
                        {
                            // Decodes the image, then resizes it into a render target: with crop the
                            // image fills width x height, scaled about its centre and clipped; without
                            // it the aspect ratio is kept and the result fits inside width x height.
                            // Failures give null as in the overload above.
                            Texture2D image = Texture2D.FromStream(graphicsDevice, istm);
                            float scale = crop ? Math.Max((float)width / image.Width, (float)height / image.Height)
                                               : Math.Min((float)width / image.Width, (float)height / image.Height);
                            if (!crop)
                            {
                                width = (int)Math.Round(image.Width * scale);
                                height = (int)Math.Round(image.Height * scale);
                            }
                            int sourceWidth = (int)Math.Round(width / scale);
                            int sourceHeight = (int)Math.Round(height / scale);
                            RenderTarget2D resized = new RenderTarget2D(graphicsDevice, width, height);
                            graphicsDevice.SetRenderTarget(resized);
                            using (SpriteBatch spriteBatch = new SpriteBatch(graphicsDevice))
                            {
                                spriteBatch.Begin();
                                spriteBatch.Draw(image, new Rectangle(0, 0, width, height),
                                    new Rectangle((image.Width - sourceWidth) / 2, (image.Height - sourceHeight) / 2, sourceWidth, sourceHeight), Color.White);
                                spriteBatch.End();
                            }
                            graphicsDevice.SetRenderTarget(null);
                            image.Dispose();
                            return resized;
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }

                return null;
            }
        }

        public static Stream GetFileStream(string fileName)
        {
            lock (lockObject)
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                if (isf.FileExists(fileName))
                {
                    // The stream is returned open and stays in use after the lock is released; the
                    // caller owns it and must dispose it, or the file stays open.
                    IsolatedStorageFileStream istm = isf.OpenFile(fileName, FileMode.Open);

                    return istm;
                }


                return null;
            }
        }

        public static void DeleteFile(string path)
        {
            lock (lockObject)
            {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                // Deleting a path that does not exist does nothing instead of raising an error.
                if (isf.FileExists(path))
                {
                    isf.DeleteFile(path);
                }
            }
        }
    }
}
