/*
 * Declares an attribute that takes a string argument but stores nothing.
 */
using System;

namespace WebAnimatorGo
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {            
        }
    }
}
