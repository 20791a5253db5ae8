namespace torneTec.Veos.Components.SimulationModuleManager
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using torneTec.Veos.Common.Libraries.VeosCore;
    using torneTec.Veos.Common.Libraries.VeosTypes;
    using torneTec.Veos.Components.SimulationModuleManager.Exceptions;
    using torneTec.Veos.Components.SimulationModuleManager.Messages;
    using torneTec.Veos.Components.SimulationModuleManager.Syntax;
    using torneTec.Veos.Components.SimulationModuleManager.Utility;

    #endregion

    /// <summary>
    /// This class provides methods for the calculation of addresses within complex data types.
    /// </summary>
    /// <remarks>
    /// It supports Target Link (TL) and AUTOSAR (AR) syntax.
    /// </remarks>
    public class AddressCalculator
    {
        /// <summary>
        /// Contains the channel alignment.
        /// </summary>
        private uint alignment;

        /// <summary>
        /// Contains the alignment of the base types.
        /// </summary>
        private IDictionary<BaseType, Alignment> alignments;

        /// <summary>
        /// Sets up TL Syntax.
        /// </summary>
        private BaseSyntax arraySyntax = new ArraySyntax();

        /// <summary>
        /// Sets up AR Syntax.
        /// </summary>
        private BaseSyntax referenceSyntax = new ReferenceSyntax();

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AddressCalculator"/> class.
        /// </summary>
        /// <param name="alignments">Alignment of the basetypes</param>
        public AddressCalculator(IDictionary<BaseType, Alignment> alignments)
        {
            // Every BaseType that occurs in a described type must be a key here.
            // GetAlignmentFromStruct reads it with the indexer, and a missing key throws
            // KeyNotFoundException.
            this.alignments = alignments;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method calculates the real address within an object with an complex datatype.
        /// It support TargetLink and AUTOSAR syntax combined in one expression.
        /// </summary>
        /// <param name="elementPath">A variable description in TargetLink or AUTOSAR syntax.</param>
        /// <param name="dataTypeDescriptor">Descriptor of the data type.</param>
        /// <param name="baseAddress">Base address of the selected struct variable.</param>
        /// <returns>Address of the variable.</returns>
        public uint ComputeAddress(string elementPath, IDataTypeDescriptor dataTypeDescriptor, uint baseAddress)
        {
            // All padding rules of the walk read this field, so it must be set from the outermost
            // type before the walk starts. It is instance state, and each call overwrites it.
            this.alignment = this.GetAlignmentFromStruct(dataTypeDescriptor);

            return this.ComputeAddressInternal(elementPath, dataTypeDescriptor, baseAddress);
        }

        #endregion

        /// <summary>
        /// Gets the alignment refering to the biggest basic datatype of a struct.
        /// </summary>
        /// <param name="dataTypeDescriptor">The datatype to start searching.</param>
        /// <returns>The alignment.</returns>
        public uint GetAlignmentFromStruct(IDataTypeDescriptor dataTypeDescriptor)
        {
            // The result is the largest alignment of any primitive reached through nested records.
            // For example, char, short and int with alignments 1, 2 and 4 give 4. A record without
            // members, or a descriptor of another kind, gives 0.
            uint alignment = 0;

            if (dataTypeDescriptor is IPrimitiveDataTypeDescriptor)
            {
                uint tmpAlignment = (uint)this.alignments[((IPrimitiveDataTypeDescriptor)dataTypeDescriptor).BaseType];
                if (tmpAlignment > alignment)
                {
                    alignment = tmpAlignment;
                }
            }
            else if (dataTypeDescriptor is IRecordDataTypeDescriptor)
            {
                IRecordDataTypeDescriptor recordDescriptor = ((IRecordDataTypeDescriptor)dataTypeDescriptor);

                foreach (IDataTypeDescriptor descriptor in recordDescriptor.RecordElements)
                {
                    uint tmpAlignment = this.GetAlignmentFromStruct(descriptor);
                    if (tmpAlignment > alignment)
                    {
                        alignment = tmpAlignment;
                    }
                }
            }

            return alignment;
        }

        /// <summary>
        /// This method calculates the real address within an object with an complex datatype.
        /// It support TargetLink and AUTOSAR syntax combined in one expression.
        /// </summary>
        /// <param name="elementPath">A variable description in TargetLink or AUTOSAR syntax.</param>
        /// <param name="dataTypeDescriptor">Descriptor of the data type.</param>
        /// <param name="baseAddress">Base address of the selected struct variable.</param>
        /// <returns>Address of the variable.</returns>
        private uint ComputeAddressInternal(string elementPath, IDataTypeDescriptor dataTypeDescriptor, uint baseAddress)
        {
            // Spaces are stripped before any regular expression runs, so paths that differ only in
            // spaces resolve alike. A null path throws here, before the descriptor check.
            elementPath = elementPath.Replace(" ", string.Empty);
            if (dataTypeDescriptor == null)
            {
                OffSimMessageForwarder.Submit(
                    new AddressCalculatorDataDescError(),
                    OffSimMessageType.BasedOnModuleNumber);
                throw new SimulationModuleManagerBaseException();
            }

            // Whichever syntax matches earliest in the remaining path handles this step.
            BaseSyntax syntax = this.NextSyntaxElement(elementPath);
            if (syntax == null)
            {
                OffSimMessageForwarder.Submit(
                    new AddressCalculatorNoMatch(),
                    OffSimMessageType.BasedOnModuleNumber);
                throw new SimulationModuleManagerBaseException();
            }

            // The path is passed by ref, and the text left in it after the match decides below
            // whether another step follows.
            Match match = syntax.ExecuteRegularExpression(ref elementPath);
            
            if (match.Success)
            {
                // A member step replaces the descriptor with the member's own. An index step keeps
                // it, because the element is described by the same descriptor.
                if (syntax is ReferenceSyntax)
                {
                    baseAddress = this.EvaluateReferenceExpression(ref dataTypeDescriptor, match, baseAddress);
                }

                if (syntax is ArraySyntax)
                {
                    baseAddress = this.EvaluateArrayExpression(ref dataTypeDescriptor, match, baseAddress);
                }
            }
            else
            {
                OffSimMessageForwarder.Submit(
                    new AddressCalculatorNoMatch(),
                    OffSimMessageType.BasedOnModuleNumber);
                throw new SimulationModuleManagerBaseException();
            }

            // Recursion ends only when the path is left as exactly this text. Each level resolves
            // one step from the address and descriptor left by the previous one.
            if (elementPath != "Expression")
            {
                baseAddress = this.ComputeAddressInternal(elementPath, dataTypeDescriptor, baseAddress);
            }

            return baseAddress;
        }

        /// <summary>
        /// This method calculates the next "subnode" of the expression as simple expression (TL or AUTOSAR).
        /// </summary>
        /// <param name="expression">The complete expression.</param>
        /// <returns>The simple element of the expression.</returns>
        private BaseSyntax NextSyntaxElement(string expression)
        {
            BaseSyntax returnSyntax = null;
            // This start value lies above any index expected in a path. With no reference match,
            // an array match is taken only below it. On equal indexes the reference syntax wins,
            // because the test below is strict.
            int smallestIndex = 64000;
            Regex regEx = this.referenceSyntax.RegularExpression();
            Match match = regEx.Match(expression);

            if (match.Success)
            {
                returnSyntax = this.referenceSyntax;
                smallestIndex = match.Index;
            }

            regEx = this.arraySyntax.RegularExpression();
            match = regEx.Match(expression);

            // Compare indexes to see, if the AddressOperator or the ArrayOperator is first
            // in the expression string
            if (match.Success && (match.Index < smallestIndex))
            {
                returnSyntax = this.arraySyntax;
            }

            return returnSyntax;
        }

        /// <summary>
        /// Evaluate an array expression.
        /// </summary>
        /// <param name="dataTypeDescriptor">data type descriptor of RecordSymbol or PrimitiveSymbol type.</param>
        /// <param name="match">contains the character matches</param>
        /// <param name="baseAddress">old address</param>
        /// <returns>new address</returns>
        private uint EvaluateArrayExpression(ref IDataTypeDescriptor dataTypeDescriptor, Match match, uint baseAddress)
        {
            // Convert.ToUInt32 throws FormatException for non-numeric text and OverflowException
            // above uint.MaxValue.
            string indexString = this.arraySyntax.GetRightOperand(match.Value);

            baseAddress = this.ComputeArrayAddress(dataTypeDescriptor, Convert.ToUInt32(indexString), baseAddress);

            return baseAddress;
        }

        /// <summary>
        /// Evaluate a reference expression.
        /// </summary>
        /// <param name="dataTypeDescriptor">data type descriptor of RecordSymbol type.</param>
        /// <param name="match">contains the character matches</param>
        /// <param name="baseAddress">old address</param>
        /// <returns>new address</returns>
        private uint EvaluateReferenceExpression(ref IDataTypeDescriptor dataTypeDescriptor, Match match, uint baseAddress)
        {
            // The cast requires the current descriptor to be a record; a primitive throws
            // InvalidCastException.
            string variableName = this.referenceSyntax.GetRightOperand(match.Value);

            // CODE to check struct for symbol name
            IEnumerator enumerator = ((IRecordDataTypeDescriptor)dataTypeDescriptor).RecordElements.GetEnumerator();

            // 0: Contains previous struct members size (starts with 0)
            uint biggestSize = 0;
            // The walk stops with the enumerator on the member that has the name, so Current below
            // is that member's descriptor for the next step.
            baseAddress = this.ComputeStructAddress(variableName, baseAddress, enumerator, 0, ref biggestSize);

            // CODE for continuing evaluation
            dataTypeDescriptor = (IDataTypeDescriptor)enumerator.Current;

            return baseAddress;
        }

        /// <summary>
        /// This private method calculates the address of a child element within an array.
        /// </summary>
        /// <param name="dataTypeDescriptor">Desriptor of the data type.</param>
        /// <param name="index">Index of an array element.</param>
        /// <param name="baseAddress">Base address of the array.</param>
        /// <returns>The new base address.</returns>
        private uint ComputeArrayAddress(IDataTypeDescriptor dataTypeDescriptor, uint index, uint baseAddress)
        {
            uint elementSize;
            // For primitives the stride is one base element; ArrayWidth is not part of it.
            if (dataTypeDescriptor is IPrimitiveDataTypeDescriptor)
            {
                IPrimitiveDataTypeDescriptor primitiveDescriptor = dataTypeDescriptor as IPrimitiveDataTypeDescriptor;
                elementSize = TypeUtility.GetSizeOfType(primitiveDescriptor.BaseType);
            }
            else
            {
                IRecordDataTypeDescriptor recordDescriptor = (IRecordDataTypeDescriptor)dataTypeDescriptor;
                uint biggestSize = 0;
                // For records the stride is the whole struct including tail padding. A name no
                // member carries makes the walk run to the end, and the end minus the start is the
                // size.
                elementSize = (this.ComputeStructAddress(string.Empty, baseAddress, recordDescriptor.RecordElements.GetEnumerator(), 0, ref biggestSize)) - baseAddress;
            }

            // Example: index 3 with stride 8 from 0x100 gives 0x118. The arithmetic is unchecked,
            // so a product past uint.MaxValue wraps.
            return baseAddress + (index * elementSize);
        }

        /// <summary>
        /// This private method calculates the address of a child element within a struct.
        /// </summary>
        /// <param name="name">Name of the searched struct member.</param>
        /// <param name="memberAddress">Base address of a child element.</param>
        /// <param name="recordMemberEnumerator">Enumerator over the struct members.</param>
        /// <param name="intermediatePaddingSize">Size of the padding bytes written between to member with different size.</param>
        /// <param name="biggestSize">Size of the biggest entry of the struct.</param>        
        /// <returns>The new base address.</returns>
        private uint ComputeStructAddress(string name, uint memberAddress, IEnumerator recordMemberEnumerator, uint intermediatePaddingSize, ref uint biggestSize)
        {
            // One call handles one member and recurses onto the next. biggestSize is shared
            // through ref, so callers must start it at 0.
            if (recordMemberEnumerator.MoveNext())
            {
                uint relativeAddress = memberAddress;
                // This returns the member's end, and relativeAddress comes back as its start after
                // padding, so their difference is the member's size.
                uint newMemberAddress = this.ComputeMemberAddress(memberAddress, ref relativeAddress, recordMemberEnumerator);

                // CODE: to compare member name with search name
                if (((IDataTypeDescriptor)recordMemberEnumerator.Current).Name != name)
                {
                    //  Calculate struct paddding, check overlap
                    if ((newMemberAddress - relativeAddress) > biggestSize)
                    {
                        biggestSize = newMemberAddress - relativeAddress;
                    }

                    // Check struct size for alignment padding
                    // due to do not exceed alignment bounderies
                    if (biggestSize > this.alignment)
                    {
                        biggestSize = this.alignment;
                    }

                    // No match, calculate next member
                    return this.ComputeStructAddress(name, newMemberAddress, recordMemberEnumerator, newMemberAddress - relativeAddress, ref biggestSize);
                }
                else
                {
                    // Read current variable
                    return relativeAddress;
                }
            }

            // Calculate tail alignment padding only if the last element in the struct
            // is not the largest one, otherwise skip to do not violate alignment bounderies.
            uint alignTailPaddingSize = 0;

            // Compute the padding beetween the end addr of the last struct member and the start
            // addr of the next iteration (so the following member).
            if (intermediatePaddingSize < biggestSize)
            {
                // biggestSize exceeds intermediatePaddingSize here, so it is at least 1 and the
                // modulo cannot divide by zero. Example: alignment 4, an int then a char from 0;
                // the char ends at 5, biggestSize is 4, the last size is 1 and 5 % 4 > 0, so 3
                // bytes pad the end to 8.
                if ((this.alignment > 1) && ((memberAddress % biggestSize) > 0))
                {
                    alignTailPaddingSize = biggestSize - intermediatePaddingSize;
                }
            }

            // A struct with no members returns its start unchanged, that is, size 0.
            return memberAddress + alignTailPaddingSize;
        }

        /// <summary>
        /// Computes the padding for a given address up to a given alignment.
        /// </summary>
        /// <param name="offset">Offset which needs padding.</param>
        /// <param name="align">Alignment value.</param>
        /// <returns>Value of the computed padding.</returns>
        private uint ComputePadding(uint offset, uint align)
        {
            // Only one align is subtracted. Example: offset 3 with align 4 gives 1, and offset 5
            // with align 4 is reduced to 1 and gives 3.
            if (offset >= align)
            {
                offset -= align;
            }

            // An offset of 0, or an align of 0 or 1, means no padding.
            return (offset > 0 && align > 1) ? (align - (offset % align)) : 0;
        }

        /// <summary>
        /// This method calculates the address of a certain variable.
        /// It also does address alignment on alignment value boundaries as specified
        /// in the alignment property within the A2L file.
        /// </summary>
        /// <param name="address">Absolute start address of the target link label.</param>
        /// <param name="relativeAddress">Relative address the variable within the struct.</param>
        /// <param name="recordMemberEnumerator">Enumerator to walk through all struct elements.</param>
        /// <returns>The address of the wanted variable.</returns>
        /// <remarks>
        /// This calculation implementation reflects the most different alignment algorithms
        /// in modern compilers/and CPU instruction sets.
        ///
        /// There are two different alignment mechanisms:
        /// - "ALIG8": data type alignment (primitive or struct), is a byte offset of a value in memory.
        ///            it is used to let the CPU/compiler perform speed and size optimizations.
        /// - "ALIGN": array alignment, usually used by PIL and TargetLink LookUp tables.
        /// </remarks>
        private uint ComputeMemberAddress(uint address, ref uint relativeAddress, IEnumerator recordMemberEnumerator)
        {
            uint relativeAddr;    // Relative address as struct element alignment
            uint paddingSize = 0;       // Padding size, could be 0 for align==1
            // For a primitive, padding comes from the candidate start modulo the type size,
            // measured against the channel alignment. Example: start 5, a 4-byte int and alignment
            // 4 give 5 % 4 = 1 and padding 3, so the member sits at 8 and ends at 12.
            if (recordMemberEnumerator.Current is IPrimitiveDataTypeDescriptor)
            {
                IPrimitiveDataTypeDescriptor dataTypeDesc = recordMemberEnumerator.Current as IPrimitiveDataTypeDescriptor;
                uint size = TypeUtility.GetSizeOfType(dataTypeDesc.BaseType);

                // Calculate (primitive) current member alignment (beween 0 and (size - 1))
                relativeAddr = relativeAddress % size;

                // Compute padding using aligment
                paddingSize = this.ComputePadding(relativeAddr, this.alignment);

                // For arrays, the size of the base type is multiplied by the array width,
                // the elements are stored without padding in between.
                if (dataTypeDesc.ArrayWidth > 0)
                {
                    size *= dataTypeDesc.ArrayWidth;
                }

                // The end address is returned. Padding goes only before the first element of an
                // array.
                address = address + paddingSize + size;
            }
            else if (recordMemberEnumerator.Current is IRecordDataTypeDescriptor)
            {
                IRecordDataTypeDescriptor structElement = recordMemberEnumerator.Current as IRecordDataTypeDescriptor;

                // Compute the size of the D_KIND (struct)
                uint dKindSize = 0;

                // It is not clear, which structure member is the biggest one because
                // alignment might be removing padding bytes for small data types.
                // Walking the whole D_KIND structure with 'dKindSize' set to 0,
                // will calculate the real size of the struct
                this.ComputeStructAddress(string.Empty, 0, structElement.RecordElements.GetEnumerator(), 0, ref dKindSize);

                // dKindSize now holds the nested record's largest member size capped at
                // this.alignment, and the end address returned by that walk is discarded.
                uint alignSize;    // Alignment boundary which depends on D_KIND static size
                // A nested record whose walk leaves dKindSize at 0, such as one without members,
                // makes alignSize 0, and the modulo below then throws DivideByZeroException.
                if (dKindSize >= this.alignment)
                {
                    alignSize = this.alignment;
                }
                else
                {
                    alignSize = dKindSize;
                }

                // Calculate (struct) current member alignment
                relativeAddr = relativeAddress % alignSize;

                // Calculate padding
                paddingSize = this.ComputePadding(relativeAddr, alignSize);

                // Variables entered in D_KIND have the same size (in case of arrays).
                // In contrast to plain members, d_kind padding is not used, same behavior
                // as primitive data.
                dKindSize = 0;
                // Each array element is walked from the previous element's end, so every element
                // gets its own tail padding, while dKindSize carries over between them.
                if (structElement.ArrayWidth > 0)
                {
                    for (int i = 0; i < structElement.ArrayWidth; i++)
                    {
                        address = this.ComputeStructAddress(string.Empty, address + paddingSize, structElement.RecordElements.GetEnumerator(), 0, ref dKindSize);
                    }
                }
                else
                {
                    address = this.ComputeStructAddress(string.Empty, address + paddingSize, structElement.RecordElements.GetEnumerator(), 0, ref dKindSize);
                }
            }

            // relativeAddress leaves as the member's start, which is the candidate start from the
            // caller plus the padding. A member of neither kind takes no space.
            relativeAddress = relativeAddress + paddingSize;
            return address;
        }
    }
}
