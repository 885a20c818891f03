/*
 * Declares the highest-numbered batch of sealed classes, each carrying one static readonly field
 * named Instance typed as the class itself. The classes neither use nor refer to one another, and
 * none assigns its field, so each Instance stays null. Access to every field ends at this
 * assembly, whether it is marked internal or protected internal, because every class is internal
 * and sealed.
 */
namespace MessageServerConsole
{
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using Microsoft.VisualBasic.CompilerServices;

    internal sealed class Singleton253
    {
        /// <summary>
        /// Protected internal adds nothing over internal in a sealed class, because no derived type
        /// exists to use the protected side.
        /// </summary>
        protected internal static readonly Singleton253 Instance;
    }

    internal sealed class Singleton252
    {
        protected internal static readonly Singleton252 Instance;
    }

    internal sealed class Singleton251
    {
        protected internal static readonly Singleton251 Instance;
    }

    internal sealed class Singleton250
    {
        protected internal static readonly Singleton250 Instance;
    }

    internal sealed class Singleton249
    {
        /// <summary>
        /// Only a field initializer or a static constructor inside Singleton249 may assign this
        /// readonly static field; none is present, so the default null remains.
        /// </summary>
        internal static readonly Singleton249 Instance;
    }

    internal sealed class Singleton248
    {
        protected internal static readonly Singleton248 Instance;
    }

    internal sealed class Singleton247
    {
        protected internal static readonly Singleton247 Instance;
    }

    internal sealed class Singleton246
    {
        protected internal static readonly Singleton246 Instance;
    }

    internal sealed class Singleton245
    {
        protected internal static readonly Singleton245 Instance;
    }

    internal sealed class Singleton244
    {
        protected internal static readonly Singleton244 Instance;
    }

    internal sealed class Singleton243
    {
        protected internal static readonly Singleton243 Instance;
    }

    internal sealed class Singleton242
    {
        protected internal static readonly Singleton242 Instance;
    }

    internal sealed class Singleton241
    {
        protected internal static readonly Singleton241 Instance;
    }

    internal sealed class Singleton240
    {
        /// <summary>
        /// A type test such as Singleton240.Instance is Singleton240 is false because the field
        /// holds null, which matches no type pattern.
        /// </summary>
        internal static readonly Singleton240 Instance;
    }

    internal sealed class Singleton239
    {
        protected internal static readonly Singleton239 Instance;
    }

    internal sealed class Singleton238
    {
        protected internal static readonly Singleton238 Instance;
    }

    internal sealed class Singleton237
    {
        protected internal static readonly Singleton237 Instance;
    }

    internal sealed class Singleton236
    {
        protected internal static readonly Singleton236 Instance;
    }

    internal sealed class Singleton235
    {
        protected internal static readonly Singleton235 Instance;
    }

    internal sealed class Singleton234
    {
        /// <summary>
        /// Member access through this field, as in Singleton234.Instance.GetHashCode(), throws
        /// NullReferenceException, so use ?. or a null check before it.
        /// </summary>
        internal static readonly Singleton234 Instance;
    }

    internal sealed class Singleton233
    {
        internal static readonly Singleton233 Instance;
    }

    internal sealed class Singleton232
    {
        internal static readonly Singleton232 Instance;
    }

    internal sealed class Singleton231
    {
        /// <summary>
        /// One static slot serves the whole program, and objects made through the compiler-supplied
        /// public constructor, new Singleton231(), do not write to it.
        /// </summary>
        internal static readonly Singleton231 Instance;
    }

    internal sealed class Singleton230
    {
        protected internal static readonly Singleton230 Instance;
    }

    internal sealed class Singleton229
    {
        protected internal static readonly Singleton229 Instance;
    }

    internal sealed class Singleton228
    {
        /// <summary>
        /// The field is never written, so any number of threads can read it at once and all observe
        /// the same null without synchronization.
        /// </summary>
        internal static readonly Singleton228 Instance;
    }

    internal sealed class Singleton227
    {
        protected internal static readonly Singleton227 Instance;
    }

    internal sealed class Singleton226
    {
        protected internal static readonly Singleton226 Instance;
    }

    internal sealed class Singleton225
    {
        protected internal static readonly Singleton225 Instance;
    }

    internal sealed class Singleton224
    {
        protected internal static readonly Singleton224 Instance;
    }

    internal sealed class Singleton223
    {
        /// <summary>
        /// With Equals and GetHashCode inherited unchanged from object, Singleton223 objects
        /// compare by reference, so two objects from separate new calls are unequal.
        /// </summary>
        internal static readonly Singleton223 Instance;
    }

    internal sealed class Singleton222
    {
        protected internal static readonly Singleton222 Instance;
    }

    internal sealed class Singleton221
    {
        internal static readonly Singleton221 Instance;
    }

    internal sealed class Singleton220
    {
        protected internal static readonly Singleton220 Instance;
    }

    internal sealed class Singleton219
    {
        protected internal static readonly Singleton219 Instance;
    }

    internal sealed class Singleton218
    {
        protected internal static readonly Singleton218 Instance;
    }

    internal sealed class Singleton217
    {
        protected internal static readonly Singleton217 Instance;
    }

    internal sealed class Singleton216
    {
        protected internal static readonly Singleton216 Instance;
    }

    internal sealed class Singleton215
    {
        protected internal static readonly Singleton215 Instance;
    }

    internal sealed class Singleton214
    {
        protected internal static readonly Singleton214 Instance;
    }

    internal sealed class Singleton213
    {
        /// <summary>
        /// The field's type is Singleton213, so only a Singleton213 reference or null fits it; an
        /// object of a sibling class such as Singleton212 does not convert.
        /// </summary>
        internal static readonly Singleton213 Instance;
    }

    internal sealed class Singleton212
    {
        protected internal static readonly Singleton212 Instance;
    }

    internal sealed class Singleton211
    {
        protected internal static readonly Singleton211 Instance;
    }

    internal sealed class Singleton210
    {
        protected internal static readonly Singleton210 Instance;
    }

    internal sealed class Singleton209
    {
        internal static readonly Singleton209 Instance;
    }

    internal sealed class Singleton208
    {
        protected internal static readonly Singleton208 Instance;
    }

    internal sealed class Singleton207
    {
        /// <summary>
        /// Sealed with no declared base class, Singleton207 derives directly from object and cannot
        /// be extended, so its members are exactly what this body and object provide.
        /// </summary>
        protected internal static readonly Singleton207 Instance;
    }
}
