/*
 * Holds another run of sealed classes, each reduced to one static readonly Instance field whose
 * type is the class itself. Nothing in these classes writes the field, so it reads as null. Apart
 * from their names, the classes differ only in marking that field internal or protected internal,
 * which gives equal reach in a sealed class.
 */
namespace MessageServerConsole
{
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using Microsoft.VisualBasic.CompilerServices;

    /// <summary>
    /// object.ReferenceEquals(Singleton057.Instance, null) returns true, so code that reads this
    /// field must treat null as the only value it will see.
    /// </summary>
    internal sealed class Singleton057
    {
        protected internal static readonly Singleton057 Instance;
    }

    internal sealed class Singleton056
    {
        protected internal static readonly Singleton056 Instance;
    }

    internal sealed class Singleton055
    {
        protected internal static readonly Singleton055 Instance;
    }

    internal sealed class Singleton054
    {
        protected internal static readonly Singleton054 Instance;
    }

    internal sealed class Singleton053
    {
        protected internal static readonly Singleton053 Instance;
    }

    internal sealed class Singleton052
    {
        /// <summary>
        /// Internal here and protected internal on neighbouring classes give the same access,
        /// limited to this assembly, because the enclosing class is itself internal.
        /// </summary>
        internal static readonly Singleton052 Instance;
    }

    internal sealed class Singleton051
    {
        internal static readonly Singleton051 Instance;
    }

    internal sealed class Singleton050
    {
        /// <summary>
        /// Being readonly, the field cannot be reassigned after type initialization, and this class
        /// provides no static constructor or initializer to set it first.
        /// </summary>
        protected internal static readonly Singleton050 Instance;
    }

    internal sealed class Singleton049
    {
        protected internal static readonly Singleton049 Instance;
    }

    internal sealed class Singleton048
    {
        protected internal static readonly Singleton048 Instance;
    }

    internal sealed class Singleton047
    {
        protected internal static readonly Singleton047 Instance;
    }

    internal sealed class Singleton046
    {
        protected internal static readonly Singleton046 Instance;
    }

    internal sealed class Singleton045
    {
        protected internal static readonly Singleton045 Instance;
    }

    internal sealed class Singleton044
    {
        protected internal static readonly Singleton044 Instance;
    }

    internal sealed class Singleton043
    {
        protected internal static readonly Singleton043 Instance;
    }

    internal sealed class Singleton042
    {
        /// <summary>
        /// Instance?.ToString() here gives null, while Instance.ToString() throws
        /// NullReferenceException because the stored reference is null.
        /// </summary>
        internal static readonly Singleton042 Instance;
    }

    internal sealed class Singleton041
    {
        protected internal static readonly Singleton041 Instance;
    }

    internal sealed class Singleton040
    {
        protected internal static readonly Singleton040 Instance;
    }

    internal sealed class Singleton039
    {
        protected internal static readonly Singleton039 Instance;
    }

    internal sealed class Singleton038
    {
        protected internal static readonly Singleton038 Instance;
    }

    internal sealed class Singleton037
    {
        protected internal static readonly Singleton037 Instance;
    }

    internal sealed class Singleton036
    {
        protected internal static readonly Singleton036 Instance;
    }

    internal sealed class Singleton035
    {
        /// <summary>
        /// Sealed, so no class may inherit from Singleton035, and its single static field cannot be
        /// hidden by a derived type's member of the same name.
        /// </summary>
        internal static readonly Singleton035 Instance;
    }

    internal sealed class Singleton034
    {
        protected internal static readonly Singleton034 Instance;
    }

    internal sealed class Singleton033
    {
        protected internal static readonly Singleton033 Instance;
    }

    internal sealed class Singleton032
    {
        protected internal static readonly Singleton032 Instance;
    }

    internal sealed class Singleton031
    {
        /// <summary>
        /// The compiler supplies a public parameterless constructor since none is declared, so new
        /// Singleton031() yields a fresh object on each call and does not touch Instance.
        /// </summary>
        internal static readonly Singleton031 Instance;
    }

    internal sealed class Singleton030
    {
        protected internal static readonly Singleton030 Instance;
    }

    internal sealed class Singleton029
    {
        protected internal static readonly Singleton029 Instance;
    }

    internal sealed class Singleton028
    {
        protected internal static readonly Singleton028 Instance;
    }

    internal sealed class Singleton027
    {
        protected internal static readonly Singleton027 Instance;
    }

    internal sealed class Singleton026
    {
        protected internal static readonly Singleton026 Instance;
    }

    internal sealed class Singleton025
    {
        protected internal static readonly Singleton025 Instance;
    }

    internal sealed class Singleton024
    {
        protected internal static readonly Singleton024 Instance;
    }

    internal sealed class Singleton023
    {
        protected internal static readonly Singleton023 Instance;
    }

    internal sealed class Singleton022
    {
        protected internal static readonly Singleton022 Instance;
    }

    internal sealed class Singleton021
    {
        /// <summary>
        /// As a static field of a non-generic class, there is exactly one Instance slot for
        /// Singleton021 in the program, shared by every reader.
        /// </summary>
        protected internal static readonly Singleton021 Instance;
    }

    internal sealed class Singleton020
    {
        protected internal static readonly Singleton020 Instance;
    }

    internal sealed class Singleton019
    {
        protected internal static readonly Singleton019 Instance;
    }

    internal sealed class Singleton018
    {
        protected internal static readonly Singleton018 Instance;
    }

    internal sealed class Singleton017
    {
        protected internal static readonly Singleton017 Instance;
    }
}
