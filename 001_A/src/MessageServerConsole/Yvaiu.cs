/*
 * Declares sealed classes that hold a single static readonly Instance field of their own type and
 * nothing else. With no initializer or static constructor, each field keeps the default null for
 * the life of the program. No class refers to another. Whether the field says internal or
 * protected internal makes no difference to who can read it, since every class is internal and
 * sealed.
 */
namespace MessageServerConsole
{
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using Microsoft.VisualBasic.CompilerServices;

    /// <summary>
    /// default(Singleton102) and Singleton102.Instance are both null, so a comparison such as
    /// Instance == null evaluates true.
    /// </summary>
    internal sealed class Singleton102
    {
        protected internal static readonly Singleton102 Instance;
    }

    internal sealed class Singleton101
    {
        /// <summary>
        /// Calling a member through this field, for example Singleton101.Instance.GetHashCode(),
        /// throws NullReferenceException; guard it with a null check or the ?. operator.
        /// </summary>
        internal static readonly Singleton101 Instance;
    }

    internal sealed class Singleton100
    {
        protected internal static readonly Singleton100 Instance;
    }

    /// <summary>
    /// No subclass can exist for the protected half of protected internal to serve, so the field is
    /// visible to this assembly and to nothing else.
    /// </summary>
    internal sealed class Singleton099
    {
        protected internal static readonly Singleton099 Instance;
    }

    internal sealed class Singleton098
    {
        protected internal static readonly Singleton098 Instance;
    }

    internal sealed class Singleton097
    {
        protected internal static readonly Singleton097 Instance;
    }

    internal sealed class Singleton096
    {
        /// <summary>
        /// Readonly plus static: writes compile only inside this class's field initializer or
        /// static constructor, and the class has neither, so the null here is fixed.
        /// </summary>
        internal static readonly Singleton096 Instance;
    }

    internal sealed class Singleton095
    {
        protected internal static readonly Singleton095 Instance;
    }

    internal sealed class Singleton094
    {
        protected internal static readonly Singleton094 Instance;
    }

    internal sealed class Singleton093
    {
        /// <summary>
        /// The class has no instance fields, so objects created through the compiler-supplied
        /// public constructor carry no state and differ only by reference.
        /// </summary>
        internal static readonly Singleton093 Instance;
    }

    internal sealed class Singleton092
    {
        protected internal static readonly Singleton092 Instance;
    }

    internal sealed class Singleton091
    {
        protected internal static readonly Singleton091 Instance;
    }

    internal sealed class Singleton090
    {
        protected internal static readonly Singleton090 Instance;
    }

    internal sealed class Singleton089
    {
        protected internal static readonly Singleton089 Instance;
    }

    internal sealed class Singleton088
    {
        /// <summary>
        /// As a static member it is reached as Singleton088.Instance on the type, not through an
        /// object reference, and one slot exists per program.
        /// </summary>
        internal static readonly Singleton088 Instance;
    }

    internal sealed class Singleton087
    {
        internal static readonly Singleton087 Instance;
    }

    internal sealed class Singleton086
    {
        protected internal static readonly Singleton086 Instance;
    }

    internal sealed class Singleton085
    {
        protected internal static readonly Singleton085 Instance;
    }

    internal sealed class Singleton084
    {
        protected internal static readonly Singleton084 Instance;
    }

    internal sealed class Singleton083
    {
        protected internal static readonly Singleton083 Instance;
    }

    internal sealed class Singleton082
    {
        protected internal static readonly Singleton082 Instance;
    }

    internal sealed class Singleton081
    {
        protected internal static readonly Singleton081 Instance;
    }

    internal sealed class Singleton080
    {
        protected internal static readonly Singleton080 Instance;
    }

    internal sealed class Singleton079
    {
        protected internal static readonly Singleton079 Instance;
    }

    internal sealed class Singleton078
    {
        protected internal static readonly Singleton078 Instance;
    }

    internal sealed class Singleton077
    {
        protected internal static readonly Singleton077 Instance;
    }

    internal sealed class Singleton076
    {
        protected internal static readonly Singleton076 Instance;
    }

    internal sealed class Singleton075
    {
        protected internal static readonly Singleton075 Instance;
    }

    internal sealed class Singleton074
    {
        internal static readonly Singleton074 Instance;
    }

    internal sealed class Singleton073
    {
        internal static readonly Singleton073 Instance;
    }

    internal sealed class Singleton072
    {
        internal static readonly Singleton072 Instance;
    }

    internal sealed class Singleton071
    {
        protected internal static readonly Singleton071 Instance;
    }

    internal sealed class Singleton070
    {
        internal static readonly Singleton070 Instance;
    }

    internal sealed class Singleton069
    {
        /// <summary>
        /// Singleton069.Instance is Singleton069 evaluates false, since null matches no type
        /// pattern.
        /// </summary>
        protected internal static readonly Singleton069 Instance;
    }

    internal sealed class Singleton068
    {
        internal static readonly Singleton068 Instance;
    }

    internal sealed class Singleton067
    {
        internal static readonly Singleton067 Instance;
    }

    internal sealed class Singleton066
    {
        internal static readonly Singleton066 Instance;
    }

    internal sealed class Singleton065
    {
        protected internal static readonly Singleton065 Instance;
    }

    internal sealed class Singleton064
    {
        /// <summary>
        /// Equals and GetHashCode are inherited from object unchanged, so equality among
        /// Singleton064 objects is by reference, and two objects from separate new calls compare
        /// unequal.
        /// </summary>
        protected internal static readonly Singleton064 Instance;
    }

    internal sealed class Singleton063
    {
        protected internal static readonly Singleton063 Instance;
    }

    internal sealed class Singleton062
    {
        protected internal static readonly Singleton062 Instance;
    }

    internal sealed class Singleton061
    {
        internal static readonly Singleton061 Instance;
    }

    internal sealed class Singleton060
    {
        protected internal static readonly Singleton060 Instance;
    }

    internal sealed class Singleton059
    {
        protected internal static readonly Singleton059 Instance;
    }

    internal sealed class Singleton058
    {
        protected internal static readonly Singleton058 Instance;
    }
}
