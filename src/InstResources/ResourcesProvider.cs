/*
 * Reads embedded resources of this assembly, either as a byte array through a resource manager or
 * as a raw manifest stream; both methods return null instead of throwing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace InstResources
{
    class ResourcesProvider
    {
        public ResourcesProvider() { }
        /// <summary>
        /// Created once and shared by every call to GetResource.
        /// </summary>
        static readonly ResourceManager manager = new ResourceManager("InstResources.InstResources", typeof(ResourcesProvider).Assembly);

        /// <summary>
        /// Returns a byte array with requested resources.
        /// </summary>
        /// <param name="name">Resource name.</param>
        public static byte[] GetResource(string name)
        {
            try
            {
                // A missing name gives null, which the cast passes through; a resource of another
                // type throws InvalidCastException, caught below.
                object resource = manager.GetObject(name);
                return (byte[])resource;
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Returns the stream of the specified resource.
        /// </summary>
        public static Stream GetStream(string name)
        {
            try
            {
                var assembly = typeof(ResourcesProvider).Assembly;
                // Needs the full manifest resource name; an unknown name yields null.
                return assembly.GetManifestResourceStream(name);
            }
            catch (Exception) { }
            return null;
        }
    }
}
