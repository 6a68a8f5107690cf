/*
 * Attribute taking one string argument; its constructor ignores that argument.
 */
using System;
using System.Windows;

namespace WebAnimator
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }

}
