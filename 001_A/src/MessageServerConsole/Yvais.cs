/*
 * Defines a batch of sealed classes whose one member is a static readonly Instance of their own
 * type, which nothing assigns and so stays null. Each class derives directly from object and
 * overrides none of its members, so equality between objects of these types is reference equality.
 * Every class is internal, which bounds any field modifier to this assembly.
 */
namespace MessageServerConsole
{
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using Microsoft.VisualBasic.CompilerServices;

    /// <summary>
    /// A type test on this field, such as Singleton151.Instance is Singleton151, evaluates false
    /// because a null reference matches no type pattern.
    /// </summary>
    internal sealed class Singleton151
    {
        internal static readonly Singleton151 Instance;
    }

    /// <summary>
    /// No constructor is declared, so the compiler adds a public parameterless one. new
    /// Singleton150() works anywhere in the assembly, while Instance stays unrelated to any object
    /// made that way.
    /// </summary>
    internal sealed class Singleton150
    {
        protected internal static readonly Singleton150 Instance;
    }

    internal sealed class Singleton149
    {
        /// <summary>
        /// Marked protected internal, yet reachable exactly where an internal member would be,
        /// since the sealed class can have no derived type.
        /// </summary>
        protected internal static readonly Singleton149 Instance;
    }

    internal sealed class Singleton148
    {
        /// <summary>
        /// Instance?.ToString() on this field yields null rather than throwing, whereas
        /// Instance.ToString() throws NullReferenceException, since the field holds its default
        /// null.
        /// </summary>
        internal static readonly Singleton148 Instance;
    }

    internal sealed class Singleton147
    {
        protected internal static readonly Singleton147 Instance;
    }

    internal sealed class Singleton146
    {
        /// <summary>
        /// Equals is not overridden, so two objects from new Singleton146() compare unequal, and
        /// object.Equals(Instance, x) is true only when x is null.
        /// </summary>
        protected internal static readonly Singleton146 Instance;
    }

    internal sealed class Singleton145
    {
        protected internal static readonly Singleton145 Instance;
    }

    internal sealed class Singleton144
    {
        protected internal static readonly Singleton144 Instance;
    }

    internal sealed class Singleton143
    {
        protected internal static readonly Singleton143 Instance;
    }

    internal sealed class Singleton142
    {
        /// <summary>
        /// Only a field initializer or a static constructor in this class can write this readonly
        /// static field; an assignment anywhere else is a compile error.
        /// </summary>
        internal static readonly Singleton142 Instance;
    }

    internal sealed class Singleton141
    {
        protected internal static readonly Singleton141 Instance;
    }

    internal sealed class Singleton140
    {
        internal static readonly Singleton140 Instance;
    }

    internal sealed class Singleton139
    {
        internal static readonly Singleton139 Instance;
    }

    internal sealed class Singleton138
    {
        protected internal static readonly Singleton138 Instance;
    }

    internal sealed class Singleton137
    {
        protected internal static readonly Singleton137 Instance;
    }

    internal sealed class Singleton136
    {
        protected internal static readonly Singleton136 Instance;
    }

    internal sealed class Singleton135
    {
        internal static readonly Singleton135 Instance;
    }

    internal sealed class Singleton134
    {
        protected internal static readonly Singleton134 Instance;
    }

    internal sealed class Singleton133
    {
        protected internal static readonly Singleton133 Instance;
    }

    internal sealed class Singleton132
    {
        protected internal static readonly Singleton132 Instance;
    }

    internal sealed class Singleton131
    {
        internal static readonly Singleton131 Instance;
    }

    internal sealed class Singleton130
    {
        protected internal static readonly Singleton130 Instance;
    }

    internal sealed class Singleton129
    {
        protected internal static readonly Singleton129 Instance;
    }

    internal sealed class Singleton128
    {
        protected internal static readonly Singleton128 Instance;
    }

    internal sealed class Singleton127
    {
        protected internal static readonly Singleton127 Instance;
    }

    internal sealed class Singleton126
    {
        protected internal static readonly Singleton126 Instance;
    }

    internal sealed class Singleton125
    {
        protected internal static readonly Singleton125 Instance;
    }

    internal sealed class Singleton124
    {
        protected internal static readonly Singleton124 Instance;
    }

    internal sealed class Singleton123
    {
        /// <summary>
        /// No code stores to this field, so concurrent readers on any thread all see the same null,
        /// with no lock needed to read it consistently.
        /// </summary>
        internal static readonly Singleton123 Instance;
    }

    internal sealed class Singleton122
    {
        protected internal static readonly Singleton122 Instance;
    }

    internal sealed class Singleton121
    {
        protected internal static readonly Singleton121 Instance;
    }

    internal sealed class Singleton120
    {
        protected internal static readonly Singleton120 Instance;
    }

    internal sealed class Singleton119
    {
        protected internal static readonly Singleton119 Instance;
    }

    internal sealed class Singleton118
    {
        protected internal static readonly Singleton118 Instance;
    }

    internal sealed class Singleton117
    {
        protected internal static readonly Singleton117 Instance;
    }

    internal sealed class Singleton116
    {
        protected internal static readonly Singleton116 Instance;
    }

    internal sealed class Singleton115
    {
        /// <summary>
        /// The field's type is Singleton115 itself, so only a Singleton115 reference or null fits;
        /// a sibling class's instance does not convert to it.
        /// </summary>
        internal static readonly Singleton115 Instance;
    }

    internal sealed class Singleton114
    {
        internal static readonly Singleton114 Instance;
    }

    internal sealed class Singleton113
    {
        protected internal static readonly Singleton113 Instance;
    }

    internal sealed class Singleton112
    {
        protected internal static readonly Singleton112 Instance;
    }

    internal sealed class Singleton111
    {
        protected internal static readonly Singleton111 Instance;
    }

    internal sealed class Singleton110
    {
        protected internal static readonly Singleton110 Instance;
    }

    internal sealed class Singleton109
    {
        protected internal static readonly Singleton109 Instance;
    }

    internal sealed class Singleton108
    {
        protected internal static readonly Singleton108 Instance;
    }

    internal sealed class Singleton107
    {
        protected internal static readonly Singleton107 Instance;
    }

    internal sealed class Singleton106
    {
        protected internal static readonly Singleton106 Instance;
    }

    internal sealed class Singleton105
    {
        protected internal static readonly Singleton105 Instance;
    }

    internal sealed class Singleton104
    {
        internal static readonly Singleton104 Instance;
    }

    internal sealed class Singleton103
    {
        protected internal static readonly Singleton103 Instance;
    }
}
