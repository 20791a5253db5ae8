/*
 * Checks AddressCalculator.ComputeAddress against the element offsets gcc gives for three C
 * variables. Each case passes an element path, the variable's descriptor from Variables and a base
 * address, and expects the base plus the element's byte offset. A missing descriptor or a path
 * that names no element must throw SimulationModuleManagerBaseException.
 */
namespace torneTec.Veos.Components.SimulationModuleManager.Tests
{
    #region Using Directives

    using System.Collections.Generic;
    using torneTec.Veos.Common.Libraries.VeosCore;
    using torneTec.Veos.Common.Libraries.VeosTypes;
    using torneTec.Veos.Components.SimulationModuleManager.Exceptions;
    using Xunit;

    #endregion

    /// <summary>
    /// Tests of the addresses of elements inside struct and array variables against the offsets gcc gives:
    /// struct { char mode; int setpoint; float limits[2]; } controller; struct { short x; short y; } points[3]; float gains[4].
    /// </summary>
    public class AddressCalculatorTests
    {
        private const uint Base = 0x1000;

        /// <summary>
        /// Each alignment equals its type's size. This is the natural alignment the gcc offsets in
        /// the cases below assume.
        /// </summary>
        private readonly AddressCalculator calculator = new AddressCalculator(new Dictionary<BaseType, Alignment>
        {
            { BaseType.Char, Alignment.Align1 },
            { BaseType.Int16, Alignment.Align2 },
            { BaseType.Int, Alignment.Align4 },
            { BaseType.Float, Alignment.Align4 },
        });

        /// <summary>
        /// Internal so that SimulationModuleTests can reuse these descriptors against the real
        /// target's memory.
        /// </summary>
        internal static readonly Dictionary<string, IDataTypeDescriptor> Variables = new Dictionary<string, IDataTypeDescriptor>
        {
            ["controller"] = new RecordDataTypeDescriptor
            {
                Name = "controller",
                RecordElements =
                {
                    new PrimitiveDataTypeDescriptor { Name = "mode", BaseType = BaseType.Char },
                    new PrimitiveDataTypeDescriptor { Name = "setpoint", BaseType = BaseType.Int },
                    new PrimitiveDataTypeDescriptor { Name = "limits", BaseType = BaseType.Float, ArrayWidth = 2 },
                },
            },
            ["points"] = new RecordDataTypeDescriptor
            {
                Name = "points",
                ArrayWidth = 3,
                RecordElements =
                {
                    new PrimitiveDataTypeDescriptor { Name = "x", BaseType = BaseType.Int16 },
                    new PrimitiveDataTypeDescriptor { Name = "y", BaseType = BaseType.Int16 },
                },
            },
            ["gains"] = new PrimitiveDataTypeDescriptor { Name = "gains", BaseType = BaseType.Float, ArrayWidth = 4 },
        };

        /// <summary>
        /// The offsets follow C layout. In controller, setpoint is padded from 1 up to 4, so limits
        /// starts at 8 and limits[1] is at 12. Each points element is two shorts, 4 bytes, so
        /// points[2] is at 8 and its y at 10. gains[2] is 2 × 4 = 8, in index or pointer syntax.
        /// </summary>
        [Theory]
        [InlineData("controller", "controller.setpoint", 4)]
        [InlineData("gains", "gains[2]", 8)]
        [InlineData("gains", "*(gains+2)", 8)]
        [InlineData("points", "points[2].y", 10)]
        [InlineData("controller", "controller.limits[1]", 12)]
        public void ComputeAddressGivesTheOffsetOfC(string variable, string elementPath, uint offset)
        {
            Assert.Equal(Base + offset, this.calculator.ComputeAddress(elementPath, Variables[variable], Base));
        }

        [Fact]
        public void ComputeAddressRejectsMissingDescriptorAndUnmatchedPath()
        {
            Assert.Throws<SimulationModuleManagerBaseException>(() => this.calculator.ComputeAddress("controller.mode", null, Base));
            // A path that names the struct itself rather than an element is expected to fail,
            // unlike a plain primitive path.
            Assert.Throws<SimulationModuleManagerBaseException>(() => this.calculator.ComputeAddress("controller", Variables["controller"], Base));
        }
    }
}
