// Missing half of the CsWin32 (Microsoft.Windows.CsWin32 0.3.106) generator output, written by hand in the generator's form.

#pragma warning disable CS1591,CS1573,CS0465,CS0649,CS8019,CS1570,CS1584,CS1658,CS0436,CS8981
using global::System;
using global::System.Diagnostics;
using global::System.Runtime.CompilerServices;

namespace Windows.Win32
{
	namespace Foundation
	{
		[DebuggerDisplay("{Value}")]
		[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.106+a37a0b4b70")]
		internal readonly partial struct WPARAM
			: IEquatable<WPARAM>
		{
			/// <summary>
			/// Unlike LPARAM and LRESULT it is unsigned and pointer-sized, so it never holds a
			/// negative number.
			/// </summary>
			internal readonly nuint Value;

			[DebuggerStepThrough, DebuggerHidden, MethodImpl(MethodImplOptions.AggressiveInlining)]
			internal WPARAM(nuint value) => this.Value = value;

			[DebuggerStepThrough, DebuggerHidden, MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static implicit operator nuint(WPARAM value) => value.Value;

			/// <summary>
			/// Converts to and from nuint implicitly, so non-negative constants pass straight into
			/// SendMessage.
			/// </summary>
			[DebuggerStepThrough, DebuggerHidden, MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static implicit operator WPARAM(nuint value) => new WPARAM(value);

			[DebuggerStepThrough, DebuggerHidden, MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static bool operator ==(WPARAM left, WPARAM right) => left.Value == right.Value;

			[DebuggerStepThrough, DebuggerHidden, MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static bool operator !=(WPARAM left, WPARAM right) => !(left == right);

			public bool Equals(WPARAM other) => this.Value == other.Value;

			public override bool Equals(object obj) => obj is WPARAM other && this.Equals(other);

			public override int GetHashCode() => this.Value.GetHashCode();

			/// <summary>
			/// Prints hex, so 255 shows as 0xff.
			/// </summary>
			public override string ToString() => $"0x{this.Value:x}";
		}
	}
}
