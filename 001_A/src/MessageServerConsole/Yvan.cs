/*
 * Declares sealed classes whose only member is a static readonly Instance of their own type, left
 * at null because nothing in the class assigns it. Declaration order inside the namespace has no
 * effect, so Singleton016 appearing before Singleton014 and Singleton015 changes nothing about
 * lookup or initialization.
 */
namespace MessageServerConsole
{
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using Microsoft.VisualBasic.CompilerServices;

    internal sealed class Singleton016
    {
        /// <summary>
        /// Internal here and protected internal on the neighbours both limit access to this
        /// assembly, since each class is internal and sealed.
        /// </summary>
        internal static readonly Singleton016 Instance;
    }

    internal sealed class Singleton014
    {
        protected internal static readonly Singleton014 Instance;
    }

    internal sealed class Singleton015
    {
        protected internal static readonly Singleton015 Instance;
    }

    internal sealed class Singleton013
    {
        protected internal static readonly Singleton013 Instance;
    }

    internal sealed class Singleton012
    {
        protected internal static readonly Singleton012 Instance;
    }

    internal sealed class Singleton011
    {
        protected internal static readonly Singleton011 Instance;
    }

    internal sealed class Singleton010
    {
        /// <summary>
        /// Reading Singleton010.Instance.ToString() throws NullReferenceException, and
        /// Singleton010.Instance == null is true.
        /// </summary>
        internal static readonly Singleton010 Instance;
    }

    internal sealed class Singleton009
    {
        protected internal static readonly Singleton009 Instance;
    }

    internal sealed class Singleton008
    {
        protected internal static readonly Singleton008 Instance;
    }

    internal sealed class Singleton007
    {
        /// <summary>
        /// No constructor is declared, so new Singleton007() compiles and makes objects independent
        /// of Instance.
        /// </summary>
        internal static readonly Singleton007 Instance;
    }

    internal sealed class Singleton006
    {
        protected internal static readonly Singleton006 Instance;
    }

    internal sealed class Singleton005
    {
        protected internal static readonly Singleton005 Instance;
    }

    internal sealed class Singleton004
    {
        protected internal static readonly Singleton004 Instance;
    }

    internal sealed class Singleton003
    {
        protected internal static readonly Singleton003 Instance;
    }

    internal sealed class Singleton002
    {
        protected internal static readonly Singleton002 Instance;
    }

    internal sealed class Singleton001
    {
        protected internal static readonly Singleton001 Instance;
    }
}
