/*
 * Declares a run of sealed classes, each holding nothing but a static readonly Instance field
 * typed as the class itself. No class assigns that field, so every Instance reads as null, and
 * none of the classes carries instance data or behaviour. The classes do not refer to one another.
 * They differ only in name and in whether the field is marked internal or protected internal,
 * which grants the same reach here because a sealed class can have no subclass.
 */
namespace MessageServerConsole
{
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using Microsoft.VisualBasic.CompilerServices;

    /// <summary>
    /// Sealed, so no type can derive from it. With no constructor declared, the compiler adds a
    /// public parameterless one, so code in this assembly can call new Singleton206() to get
    /// objects separate from Instance.
    /// </summary>
    internal sealed class Singleton206
    {
        /// <summary>
        /// Readonly static: only a field initializer or a static constructor inside this class may
        /// store to it, so an assignment written elsewhere fails to compile. With neither present,
        /// reads return null.
        /// </summary>
        internal static readonly Singleton206 Instance;
    }

    internal sealed class Singleton205
    {
        /// <summary>
        /// Protected internal here reaches exactly as far as plain internal, because the sealed
        /// class rules out the subclasses the protected part would admit.
        /// </summary>
        protected internal static readonly Singleton205 Instance;
    }

    internal sealed class Singleton204
    {
        /// <summary>
        /// Dereferencing this field, as in Singleton204.Instance.ToString(), throws
        /// NullReferenceException because the field keeps its default null, so a null check is
        /// needed before any member call.
        /// </summary>
        internal static readonly Singleton204 Instance;
    }

    internal sealed class Singleton203
    {
        protected internal static readonly Singleton203 Instance;
    }

    internal sealed class Singleton202
    {
        /// <summary>
        /// Typed as Singleton202, so only a Singleton202 reference or null fits here; an object of
        /// a sibling class such as Singleton201 does not convert.
        /// </summary>
        internal static readonly Singleton202 Instance;
    }

    internal sealed class Singleton201
    {
        internal static readonly Singleton201 Instance;
    }

    internal sealed class Singleton200
    {
        /// <summary>
        /// As a static field it is one slot shared by the whole program, not one per object, and
        /// creating objects with new leaves it untouched.
        /// </summary>
        protected internal static readonly Singleton200 Instance;
    }

    internal sealed class Singleton199
    {
        /// <summary>
        /// The class declares no instance fields, so two objects of it differ only by reference
        /// identity, and ReferenceEquals(Singleton199.Instance, null) evaluates true.
        /// </summary>
        protected internal static readonly Singleton199 Instance;
    }

    internal sealed class Singleton198
    {
        protected internal static readonly Singleton198 Instance;
    }

    internal sealed class Singleton197
    {
        protected internal static readonly Singleton197 Instance;
    }

    internal sealed class Singleton196
    {
        protected internal static readonly Singleton196 Instance;
    }

    internal sealed class Singleton195
    {
        protected internal static readonly Singleton195 Instance;
    }

    internal sealed class Singleton194
    {
        protected internal static readonly Singleton194 Instance;
    }

    internal sealed class Singleton193
    {
        protected internal static readonly Singleton193 Instance;
    }

    internal sealed class Singleton192
    {
        protected internal static readonly Singleton192 Instance;
    }

    internal sealed class Singleton191
    {
        protected internal static readonly Singleton191 Instance;
    }

    internal sealed class Singleton190
    {
        protected internal static readonly Singleton190 Instance;
    }

    internal sealed class Singleton189
    {
        protected internal static readonly Singleton189 Instance;
    }

    internal sealed class Singleton188
    {
        protected internal static readonly Singleton188 Instance;
    }

    internal sealed class Singleton187
    {
        protected internal static readonly Singleton187 Instance;
    }

    internal sealed class Singleton186
    {
        internal static readonly Singleton186 Instance;
    }

    internal sealed class Singleton185
    {
        internal static readonly Singleton185 Instance;
    }

    internal sealed class Singleton184
    {
        protected internal static readonly Singleton184 Instance;
    }

    internal sealed class Singleton183
    {
        /// <summary>
        /// The internal class caps visibility: even a public modifier on this field would not
        /// expose it outside the assembly.
        /// </summary>
        internal static readonly Singleton183 Instance;
    }

    internal sealed class Singleton182
    {
        internal static readonly Singleton182 Instance;
    }

    internal sealed class Singleton181
    {
        protected internal static readonly Singleton181 Instance;
    }

    internal sealed class Singleton180
    {
        protected internal static readonly Singleton180 Instance;
    }

    internal sealed class Singleton179
    {
        internal static readonly Singleton179 Instance;
    }

    internal sealed class Singleton178
    {
        protected internal static readonly Singleton178 Instance;
    }

    internal sealed class Singleton177
    {
        internal static readonly Singleton177 Instance;
    }

    internal sealed class Singleton176
    {
        protected internal static readonly Singleton176 Instance;
    }

    internal sealed class Singleton175
    {
        internal static readonly Singleton175 Instance;
    }

    internal sealed class Singleton174
    {
        protected internal static readonly Singleton174 Instance;
    }

    internal sealed class Singleton173
    {
        protected internal static readonly Singleton173 Instance;
    }

    internal sealed class Singleton172
    {
        protected internal static readonly Singleton172 Instance;
    }

    internal sealed class Singleton171
    {
        protected internal static readonly Singleton171 Instance;
    }

    internal sealed class Singleton170
    {
        protected internal static readonly Singleton170 Instance;
    }

    internal sealed class Singleton169
    {
        internal static readonly Singleton169 Instance;
    }

    internal sealed class Singleton168
    {
        internal static readonly Singleton168 Instance;
    }

    internal sealed class Singleton167
    {
        protected internal static readonly Singleton167 Instance;
    }

    internal sealed class Singleton166
    {
        protected internal static readonly Singleton166 Instance;
    }

    internal sealed class Singleton165
    {
        protected internal static readonly Singleton165 Instance;
    }

    internal sealed class Singleton164
    {
        protected internal static readonly Singleton164 Instance;
    }

    internal sealed class Singleton163
    {
        protected internal static readonly Singleton163 Instance;
    }

    internal sealed class Singleton162
    {
        protected internal static readonly Singleton162 Instance;
    }

    internal sealed class Singleton161
    {
        protected internal static readonly Singleton161 Instance;
    }

    internal sealed class Singleton160
    {
        protected internal static readonly Singleton160 Instance;
    }

    internal sealed class Singleton159
    {
        internal static readonly Singleton159 Instance;
    }

    internal sealed class Singleton158
    {
        protected internal static readonly Singleton158 Instance;
    }

    internal sealed class Singleton157
    {
        protected internal static readonly Singleton157 Instance;
    }

    internal sealed class Singleton156
    {
        internal static readonly Singleton156 Instance;
    }

    internal sealed class Singleton155
    {
        internal static readonly Singleton155 Instance;
    }

    internal sealed class Singleton154
    {
        protected internal static readonly Singleton154 Instance;
    }

    internal sealed class Singleton153
    {
        internal static readonly Singleton153 Instance;
    }

    internal sealed class Singleton152
    {
        protected internal static readonly Singleton152 Instance;
    }
}
