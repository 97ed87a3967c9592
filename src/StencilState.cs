/*
 * Describes a stencil test and its write operations as an immutable value, and packs it into two
 * ints that drive equality, hashing and ordering. funcOps holds the comparison and the three
 * operations as 3-bit codes; masks holds the write mask, the reference and the comparison mask as
 * bytes. A high bit in each int marks the mode. Factory methods build common setups, and Apply
 * passes the state to a GraphicsDevice.
 */
using System;

namespace Brivizo {
    public readonly struct StencilState : IEquatable<StencilState>, IComparable<StencilState> {
        /// <summary>
        /// In funcOps the comparison takes bits 0-2 and each operation takes 3 bits from its
        /// offset; in masks the write mask takes bits 0-7, the reference 8-15 and the comparison
        /// mask 16-23.
        /// </summary>
        private const int StencilFailBitOffset = 7;
        private const int DepthFailBitOffset = 14;
        private const int SuccessBitOffset = 21;
        private const int ReferenceBitOffset = 8;
        private const int FuncMaskBitOffset = 16;

        public readonly StencilMode Mode;
        public readonly byte Mask;
        public readonly StencilFunc Func;
        public readonly byte ReferenceValue;
        public readonly byte FuncMask;
        public readonly StencilOp StencilFail;
        public readonly StencilOp DepthFail;
        public readonly StencilOp Success;

        private readonly int masks;
        private readonly int funcOps;
        private readonly int hashcode;

        public static StencilState Disabled {
            get {
                return new StencilState(StencilMode.Disabled);
            }
        }
        /// <summary>
        /// Every field is zero, which packs the same as StencilState(StencilMode.DontCare).
        /// </summary>
        public static StencilState DontCare {
            get {
                return new StencilState();
            }
        }

        public StencilState(StencilMode mode) {
            if (mode != StencilMode.DontCare && mode != StencilMode.Disabled) {
                throw new ArgumentException("When creating a StencilState with only a StencilMode argument its value cannot be StencilMode.Enabled", nameof(mode));
            }

            Mode = mode;

            Mask = 0;
            Func = StencilFunc.Default;
            ReferenceValue = 0;
            FuncMask = 0;
            StencilFail = StencilOp.Default;
            DepthFail = StencilOp.Default;
            Success = StencilOp.Default;

            // Disabled sets bits 29 and 28, so it differs from every enabled state (bits 31 and
            // 30) and from DontCare (all zero).
            if (mode == StencilMode.Disabled) {
                funcOps = 1 << 29;
                masks = 1 << 28;
            } else { // DontCare
                funcOps = masks = 0;
            }

            hashcode = funcOps ^ masks;
        }

        public StencilState(byte mask, StencilFunc func, byte referenceValue, byte funcMask, StencilOp stencilFail, StencilOp depthFail, StencilOp success) {
            Mode = StencilMode.Enabled;

            Mask = mask;

            // A default func is stored as Always; both pack to code 0, so the two forms compare
            // equal.
            Func = func == default ? StencilFunc.Always : func;
            ReferenceValue = referenceValue;
            FuncMask = funcMask;

            StencilFail = stencilFail;
            DepthFail = depthFail;
            Success = success;

            // Op codes are 3 bits and the offsets are 7 apart, so fields never overlap; bit 31
            // then makes funcOps negative for every enabled state.
            funcOps =
                FuncToBits(func) |
                OpToBits(StencilFail) << StencilFailBitOffset |
                OpToBits(DepthFail) << DepthFailBitOffset |
                OpToBits(Success) << SuccessBitOffset;
            masks =
                Mask |
                ReferenceValue << ReferenceBitOffset |
                FuncMask << FuncMaskBitOffset;

            funcOps |= 1 << 31;
            masks |= 1 << 30;

            hashcode = funcOps ^ masks;
        }

        /// <summary>
        /// Uses the current device, then the default one, and throws when neither exists.
        /// </summary>
        public void Apply()
            => Apply(GraphicsDevice.Current ?? GraphicsDevice.Default ?? throw new GraphicsContextMissingException("Cannot apply StencilState."));

        public void Apply(GraphicsDevice graphicsDevice)
            => graphicsDevice.ApplyStencilState(this);

        /// <summary>
        /// Equality looks only at the packed ints, so states that differ only in ways the packing
        /// merges, such as Default versus Always, are equal.
        /// </summary>
        public override bool Equals(object obj)
            => obj is StencilState state && state.masks == masks && state.funcOps == funcOps;

        public bool Equals(StencilState b)
            => b.masks == masks && b.funcOps == funcOps;

        public override int GetHashCode()
            => hashcode;

        public static bool operator ==(StencilState lhs, StencilState rhs)
            => lhs.Equals(rhs);

        public static bool operator !=(StencilState lhs, StencilState rhs)
            => !lhs.Equals(rhs);

        /// <summary>
        /// Orders by masks, then by funcOps as signed ints. A DontCare state on either side
        /// compares 0 with anything, even where Equals is false. Example: Disabled (masks 2^28)
        /// sorts before any enabled state (masks at least 2^30).
        /// </summary>
        public int CompareTo(StencilState other) {
            // Matching packed fields order as 0 without further checks.
            if (masks == other.masks && funcOps == other.funcOps)
                return 0; // For performance

            if (Mode == StencilMode.DontCare || other.Mode == StencilMode.DontCare)
                return 0; // don't care about comparisons with our default or expected state

            if (masks > other.masks)
                return 1;

            if (masks < other.masks)
                return -1;

            // stencil fails ; depth fails ; success ; func
            if (funcOps > other.funcOps)
                return 1;

            if (funcOps < other.funcOps)
                return -1;

            return 0;
        }

        /// <summary>
        /// The test always passes, and where the stencil and depth tests pass the stencil value is
        /// replaced by value.
        /// </summary>
        public static StencilState Write(byte value) => new StencilState(0xFF, StencilFunc.Always, value, 0xFF, StencilOp.Keep, StencilOp.Keep, StencilOp.Replace);

        /// <summary>
        /// A negative value turns into Decrement with its magnitude; wrap selects the wrapping
        /// operation.
        /// </summary>
        public static StencilState Increment(int value = 1, bool wrap = true) {
            if (value < 0)
                return Decrement(-value, wrap);

            return new StencilState(0xFF, StencilFunc.Always, Cast.ToByte(value), 0xFF, StencilOp.Keep, StencilOp.Keep, wrap ? StencilOp.IncrementWrap : StencilOp.Increment);
        }

        /// <summary>
        /// Mirrors Increment: a negative value turns into Increment with its magnitude.
        /// </summary>
        public static StencilState Decrement(int value = 1, bool wrap = true) {
            if (value < 0)
                return Increment(-value, wrap);

            return new StencilState(0xFF, StencilFunc.Always, Cast.ToByte(value), 0xFF, StencilOp.Keep, StencilOp.Keep, wrap ? StencilOp.DecrementWrap : StencilOp.Decrement);
        }

        /// <summary>
        /// Swaps the direction of ordered comparisons so that a condition on stencil against value
        /// is written with value as the left operand: stencil &gt; value is value &lt; stencil.
        /// Equal, NotEqual, Always and Never are symmetric and pass through. Every op is Keep, so
        /// the stencil buffer stays unchanged.
        /// </summary>
        public static StencilState MaskUnlessStencil(StencilFunc func, byte value) {
            switch (func) {
                case StencilFunc.Greater:
                    func = StencilFunc.Less;
                    break;
                case StencilFunc.GreaterEqual:
                    func = StencilFunc.LessEqual;
                    break;
                case StencilFunc.Less:
                    func = StencilFunc.Greater;
                    break;
                case StencilFunc.LessEqual:
                    func = StencilFunc.GreaterEqual;
                    break;
            }

            return new StencilState(0xFF, func, value, 0xFF, StencilOp.Keep, StencilOp.Keep, StencilOp.Keep);
        }

        /// <summary>
        /// Negates func first, so MaskWhereStencil(Equal, 1) builds MaskUnlessStencil(NotEqual, 1).
        /// </summary>
        public static StencilState MaskWhereStencil(StencilFunc func, byte value)
            => MaskUnlessStencil(ReverseFunc(func), value);

        /// <summary>
        /// Logical negation of a comparison; Default counts as Always and becomes Never, and
        /// unlisted values come back unchanged.
        /// </summary>
        private static StencilFunc ReverseFunc(StencilFunc func) {
            switch (func) {
                case StencilFunc.Default:
                case StencilFunc.Always:
                    return StencilFunc.Never;
                case StencilFunc.Equal:
                    return StencilFunc.NotEqual;
                case StencilFunc.Greater:
                    return StencilFunc.LessEqual;
                case StencilFunc.GreaterEqual:
                    return StencilFunc.Less;

                case StencilFunc.Less:
                    return StencilFunc.GreaterEqual;
                case StencilFunc.LessEqual:
                    return StencilFunc.Greater;

                case StencilFunc.Never:
                    return StencilFunc.Always;
                case StencilFunc.NotEqual:
                    return StencilFunc.Equal;

                default:
                    return func;
            }
        }

        /// <summary>
        /// 3-bit codes for funcOps; Default is 0 and an unknown value throws.
        /// </summary>
        private static int OpToBits(StencilOp op) {
            switch (op) {
                case StencilOp.Default:
                    return 0;
                case StencilOp.Decrement:
                    return 1;
                case StencilOp.DecrementWrap:
                    return 2;
                case StencilOp.Increment:
                    return 3;
                case StencilOp.IncrementWrap:
                    return 4;
                case StencilOp.Invert:
                    return 5;
                case StencilOp.Replace:
                    return 6;
                case StencilOp.Keep:
                    return 7;
            }

            throw new NotImplementedException("Unknown StencilOp value " + op.GetName<StencilOp>());
        }

        /// <summary>
        /// Default and Always share code 0, so they pack identically; an unknown value throws.
        /// </summary>
        private static int FuncToBits(StencilFunc func) {
            switch (func) {
                case StencilFunc.Default:
                case StencilFunc.Always:
                    return 0;
                case StencilFunc.Equal:
                    return 1;
                case StencilFunc.Greater:
                    return 2;
                case StencilFunc.GreaterEqual:
                    return 3;
                case StencilFunc.Less:
                    return 4;
                case StencilFunc.LessEqual:
                    return 5;
                case StencilFunc.Never:
                    return 6;
                case StencilFunc.NotEqual:
                    return 7;
            }

            throw new NotImplementedException("Unknown StencilFunc value " + func.GetName<StencilFunc>());
        }
    }
}
