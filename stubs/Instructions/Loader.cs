/*
 * Part of the sample install instruction: links its assembly into the host.
 */
using System;

namespace Instructions
{
    public static class Loader
    {
        /// <summary>
        /// Returns a type of the instruction assembly.
        /// </summary>
        public static Type Init()
        {
            return typeof(SampleInstruction);
        }
    }
}
