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
		internal readonly partial struct HWND
			: IEquatable<HWND>
		{
			/// <summary>
			/// Pointer-sized window handle; zero means no window, which is what FindWindow returns
			/// when nothing matches.
			/// </summary>
			internal readonly nint Value;

			[DebuggerStepThrough, DebuggerHidden, MethodImpl(MethodImplOptions.AggressiveInlining)]
			internal HWND(nint value) => this.Value = value;

			internal static HWND Null => default;

			internal bool IsNull => Value == default;

			[DebuggerStepThrough, DebuggerHidden, MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static implicit operator nint(HWND value) => value.Value;

			/// <summary>
			/// Wrapping an nint needs an explicit cast, while reading one out is implicit.
			/// </summary>
			[DebuggerStepThrough, DebuggerHidden, MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static explicit operator HWND(nint value) => new HWND(value);

			[DebuggerStepThrough, DebuggerHidden, MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static bool operator ==(HWND left, HWND right) => left.Value == right.Value;

			[DebuggerStepThrough, DebuggerHidden, MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static bool operator !=(HWND left, HWND right) => !(left == right);

			public bool Equals(HWND other) => this.Value == other.Value;

			public override bool Equals(object obj) => obj is HWND other && this.Equals(other);

			public override int GetHashCode() => this.Value.GetHashCode();

			public override string ToString() => $"0x{this.Value:x}";

			/// <summary>
			/// Widens to HANDLE implicitly with the same value; going back needs a cast through
			/// nint.
			/// </summary>
			[DebuggerStepThrough, DebuggerHidden, MethodImpl(MethodImplOptions.AggressiveInlining)]
			public static implicit operator HANDLE(HWND value) => new HANDLE(value.Value);
		}
	}
}
