/*
 * Ties the configured CPU to a set of named segments and stores the assembler's output bytes and
 * labels. Bytes and labels go into whichever segment is current. Segments created with start
 * address -1 are written from SegmentMemory's default base of 0x0100 and stay unplaced.
 * FinalizeSegments places each unplaced non-empty segment right after the previous one, shifts its
 * relocatable labels by the difference, and then empties every segment's memory while keeping
 * labels and addresses. Save merges the segments and writes them in the chosen format, and
 * breakpoints with global labels can be written as monitor command lines.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace Assembler
{
    /// <summary>
    /// The target machine including its architecture and segments.
    /// </summary>
    public class Target
    {
        private Settings settings;

        private Cpu cpu;

        public CpuTypes CpuType { get; set; }
        public int MemorySizeKB { get; set; }
        public int MaxMemorySizeKB { get; set; }
        public int DefaultStartAddress { get; }

        /// <summary>
        /// SetTarget refills this with Code, Data and BSS; Save later removes empty ones other than
        /// Code.
        /// </summary>
        private SegmentCollection Segments = new SegmentCollection();

        /// <summary>
        /// Breakpoints only guards against duplicate addresses; BreakpointStrings holds the
        /// matching command text in the same order.
        /// </summary>
        private List<int> Breakpoints = new List<int>();
        private List<string> BreakpointStrings = new List<string>();

        /// <summary>
        /// Line number where the current local-label scope began; CloseLocalLabels sets it, and
        /// each new label copies it into LineNumberStart.
        /// </summary>
        private int LabelScopeStart = 1;

        public Target( Settings settingsObject )
        {
            this.settings = settingsObject;
            this.MaxMemorySizeKB = this.settings.MaxMemorySizeKB;
            this.DefaultStartAddress = this.settings.DefaultStartAddress;

            this.SetTarget( this.settings.CpuType, this.settings.MemorySizeKB, false );
        }

        /// <summary>
        /// When reset is true, the change is refused once any segment holds bytes or more than the
        /// three default segments exist. Otherwise the Cpu is rebuilt and the segments are
        /// recreated, which also discards every label stored in them.
        /// </summary>
        public bool SetTarget( CpuTypes cpuType, int memorySizeKB, bool reset )
        {
            if( reset )
            {
                if( !this.Segments.IsMemoryEmpty() || this.Segments.Items.Count > 3)
                {
                    return false;
                }
            }

            this.CpuType = cpuType;
            this.MemorySizeKB = memorySizeKB;

            this.cpu = new Cpu( cpuType, this.settings.UndocumentedInstructions );
            this.CreateDefaultSegments();

            return true;
        }

        public Cpu GetCpu()
        {
            return this.cpu;
        }

        public CpuTypes GetCpuType( string name )
        {
            return Cpu.GetType( name );
        }

        public RegisterTypes GetCpuRegister( string name )
        {
            return this.cpu.GetRegister( name );
        }

        public Instruction GetCpuInstruction( string name, AddressingTypes addressingType )
        {
            return this.cpu.GetInstruction( name, addressingType );
        }

        public Instruction GetCpuInstruction( byte opCode )
        {
            return this.cpu.GetInstruction( opCode );
        }

        public Instruction GetCpuInstructionFunction()
        {
            return this.cpu.GetInstructionFunction();
        }

        public Instruction GetCpuInstructionEndFunction()
        {
            return this.cpu.GetInstructionEndFunction();
        }

        public bool MnemonicExists( string name )
        {
            return this.cpu.MnemonicExists( name );
        }

        /// <summary>
        /// Code gets the default start address and is marked placed. Data and BSS get -1, so their
        /// memory writes from 0x0100 and their address stays unplaced until FinalizeSegments.
        /// </summary>
        public void CreateDefaultSegments()
        {
            this.Segments.Clear();

            this.CreateSegment("Code", this.DefaultStartAddress, this.MemorySizeKB);
            this.CreateSegment("Data", -1, this.MemorySizeKB);
            this.CreateSegment("BSS", -1, this.MemorySizeKB);

            this.SetCurrentSegment( "Code" );
        }

        /// <summary>
        /// Returns null, adding nothing, when the size exceeds MaxMemorySizeKB or when the name
        /// already exists or is empty.
        /// </summary>
        public Segment CreateSegment( string name, int startAddress, int memorySizeKB )
        {
            if( memorySizeKB > this.MaxMemorySizeKB )
            {
                return null;
            }

            Segment segment = new Segment();

            segment.Name = name;
            segment.StartAddress = startAddress;

            if( segment.StartAddress >= 0 )
            {
                segment.AddressDefined = true;
            }

            segment.SetMemory( memorySizeKB, startAddress);

            if( !this.Segments.Add( segment ) )
            {
                return null;
            }

            return segment;
        }

        public Segment GetCurrentSegment()
        {
            return this.Segments.Current;
        }

        /// <summary>
        /// An unknown name also leaves Current null, while every method that writes through Current
        /// needs it to be set.
        /// </summary>
        public bool SetCurrentSegment( string name )
        {
            this.Segments.Current = this.Segments.Get( name );

            if( this.Segments.Current == null )
            {
                return false;
            }

            return true;
        }

        public bool SegmentExists( string name )
        {
            return this.Segments.Contains( name );
        }

        /// <summary>
        /// Example: Code at 0x0800 with bytes up to 0x08FF ends at 0x08FF. An unplaced, non-empty
        /// Data then starts at 0x0900, and its relocatable labels move by 0x0900 - 0x0100 = 0x0800,
        /// so one at 0x0105 becomes 0x0905. An empty placed segment ends at StartAddress - 1, so
        /// the next one starts at that same StartAddress. Empty unplaced segments are skipped and
        /// keep -1.
        /// </summary>
        public void FinalizeSegments()
        {
            int nextSegmentStartAddress = 0;

            // Compute any needed segment start addresses.
            foreach( Segment segment in this.Segments.Items )
            {
                if( segment.StartAddress == -1 )
                {
                    // Segment has not been defined; fallow.
                    if( !segment.Memory.IsEmpty )
                    {
                        segment.StartAddress = nextSegmentStartAddress + 1;
                        // GetEndAddress runs before AddressDefined is set, so it counts from the
                        // new StartAddress plus DataLength instead of returning the memory's own
                        // highest address, which still lies near 0x0100.
                        nextSegmentStartAddress = segment.GetEndAddress();
                        segment.AddressDefined = true;

                        // Passing 0 as lineNumber selects every relocatable address label whose
                        // LineNumberStart is not negative.
                        this.AdjustRelocatableLabels(segment, 0, segment.StartAddress - 0x0100);
                    }
                }
                else
                {
                    nextSegmentStartAddress = segment.GetEndAddress();
                }
            }

            this.SetCurrentSegment( "Code" );

            // Each segment's memory is emptied at its StartAddress, so bytes written so far are
            // dropped while start addresses and labels stay; a segment still at -1 writes from
            // 0x0100 again.
            foreach (Segment segment in this.Segments.Items)
            {
                segment.ResetMemory();
            }
        }

        public void ClearSegments()
        {
            this.Segments.Clear();
        }

        /// <summary>
        /// The file is looked up in the include paths and its bytes are loaded into the current
        /// segment; the return value comes from FileHandler.LoadBytes.
        /// </summary>
        public int Load( string filename, bool auto, int offset, int length )
        {
            filename = FileHandler.FindFile( filename, this.settings.IncludePaths );

            return FileHandler.LoadBytes( this.Segments.Current, filename, auto, offset, length );
        }

        /// <summary>
        /// The merged image is written first, then each non-empty segment is written separately
        /// when more than one segment remains after RemoveEmpty. Example with addresses in names:
        /// base "game", type Bin and range 0x0800-0x08ff give "game_$0800-$08ff.bin", and a segment
        /// named Data gives "game-Data_$0900-$09ff.bin".
        /// </summary>
        public void Save()
        {
            bool showAddressesInFilename = true;
            string filenameFormat = "{0}_${2:x04}-${3:x04}.{1}";
            string segmentFilenameFormat = "{0}-{2}_${3:x04}-${4:x04}.{1}";

            // D64 and T64 output never carries addresses in file names.
            if( !this.settings.ShowAddressesInFilename || 
                this.settings.OutputFileType == FileTypes.D64 || 
                this.settings.OutputFileType == FileTypes.T64 )
            {
                showAddressesInFilename = false;
            }

            string filename = "";
            string baseFilename = this.settings.GetOutputFilename();
            string outputFileExt = this.settings.OutputFileType.ToString().ToLower();

            // D64 output is first built and saved as a .t64 file, which SaveD64 converts
            // afterwards.
            if( this.settings.OutputFileType == FileTypes.D64 )
            {
                outputFileExt = "t64";
            }

            List<byte> t64ByteList = null;
            string t64Filename = "";

            FileHandler.DeleteOutputFiles( baseFilename, outputFileExt );

            Converter converter = new Converter( this.settings );

            // Segments with no bytes and no labels are dropped before merging, so they play no
            // part in the merged buffer size.
            this.Segments.RemoveEmpty();
            Segment mergedSegment = this.Segments.GetMergedSegment();

            filename = string.Format( "{0}.{1}", baseFilename, outputFileExt );

            if( showAddressesInFilename )
            {
                filename = string.Format( 
                    filenameFormat, baseFilename, outputFileExt,
                    mergedSegment.Memory.MinimumAddress, mergedSegment.Memory.MaximumAddress);
            }

            if( this.settings.OutputFileType == FileTypes.Bin )
            {
                this.SaveBin( filename, mergedSegment );
            }
            else if( this.settings.OutputFileType == FileTypes.H6X )
            {
                this.SaveH6X( filename, mergedSegment );
            }
            else
            {
                // Any type other than Bin and H6X starts a T64 byte list holding the merged
                // segment; per-segment data is appended to the same list below.
                t64Filename = filename;
                t64ByteList = converter.CreateT64();
                converter.AddSegmentToT64( t64ByteList, filename, mergedSegment, true );
            }

            if( mergedSegment.MemoryOverlap )
            {
                Console.WriteLine();
                Console.WriteLine("Warning: Memory overlap detected among segments, resulting in data overwrites.");
                Console.WriteLine("         Manual linking of the segment binaries may be necessary.");
                Console.WriteLine();
            }

            if( this.Segments.Items.Count > 1 )
            {
                foreach( Segment itemSegment in this.Segments.Items )
                {
                    if( !itemSegment.Memory.IsEmpty )
                    {
                        // Spaces and apostrophes are stripped so the segment name fits in a file
                        // name, e.g. "Hi Mem's" becomes "HiMems".
                        string segmentNameString = itemSegment.Name.Replace( " ", "" ).Replace( "'", "" );

                        filename = string.Format( 
                            "{0}-{2}.{1}", baseFilename, outputFileExt, segmentNameString );

                        if( showAddressesInFilename )
                        {
                            filename = string.Format( 
                                segmentFilenameFormat, baseFilename, outputFileExt,
                                segmentNameString,
                                itemSegment.Memory.MinimumAddress, 
                                itemSegment.Memory.MaximumAddress);
                        }

                        if( this.settings.OutputFileType == FileTypes.Bin )
                        {
                            this.SaveBin( filename, itemSegment );
                        }
                        else if (this.settings.OutputFileType == FileTypes.H6X )
                        {
                            this.SaveH6X( filename, itemSegment );
                        }
                        else
                        {
                            converter.AddSegmentToT64( t64ByteList, segmentNameString, itemSegment, false );
                        }
                    }
                }
            }

            // Only D64 and T64 write the collected list, under the name chosen for the merged
            // image; the D64 conversion runs only if that save succeeded.
            if( this.settings.OutputFileType == FileTypes.D64 || this.settings.OutputFileType == FileTypes.T64 )
            {
                bool result = FileHandler.SaveBytes( t64Filename, t64ByteList );

                if( result == true )
                {
                    if( this.settings.OutputFileType == FileTypes.D64 )
                    {
                        this.SaveD64( t64Filename );
                    }
                }
            }
        }

        /// <summary>
        /// Unless raw files are requested, the data is prefixed with the bytes
        /// Utility.GetValueBytes16 makes from the lowest written address, in the CPU's byte order.
        /// </summary>
        private bool SaveBin( string filename, Segment segment )
        {
            List<byte> linkBytes = new List<byte>();

            if( !this.settings.UseRawFiles )
            {
                linkBytes = Utility.GetValueBytes16( segment.Memory.MinimumAddress, this.cpu.Endianness );
            }

            return FileHandler.SaveBytes( segment, filename, linkBytes );
        }

        private bool SaveH6X( string filename, Segment segment )
        {
            Converter converter = new Converter( this.settings );
            string text = converter.SegmentToH6X( segment, false );

            return FileHandler.SaveText( filename, text, Encoding.ASCII );
        }

        private bool SaveD64( string t64Filename )
        {
            Converter converter = new Converter( this.settings );
            return converter.ConvertT64toD64( t64Filename );
        }

        public int GetCurrentAddress()
        {
            return this.Segments.Current.Memory.CurrentAddress;
        }

        public void SetCurrentAddress( int address )
        {
            this.Segments.Current.Memory.CurrentAddress = address;
            this.Segments.Current.AddressDefined = true;
        }

        /// <summary>
        /// Reads across all segments by building a fresh merged image, with its full-size buffer,
        /// on every call.
        /// </summary>
        public List<byte> GetBytes( int startAddress, int length )
        {
            return this.Segments.GetMergedSegment().Memory.GetBytes( startAddress, length );
        }

        public bool SetByte( byte value )
        {
            return this.Segments.Current.Memory.SetByte( value );
        }

        public bool SetByte( int value )
        {
            return this.SetByte( Utility.GetValueByte8( value ) );
        }

        /// <summary>
        /// Writes one byte at a time at the current segment's CurrentAddress and stops at the first
        /// failure, keeping the bytes already written.
        /// </summary>
        public bool SetBytes( List<byte> bytes )
        {
            foreach( byte value in bytes )
            {
                if( !this.SetByte( value ) )
                {
                    // Memory start address beyond maximum possible.
                    return false;
                }
            }

            return true;
        }

        public bool SetInstructionBytes( Instruction instruction, int value, int value2 )
        {
            return this.SetBytes( instruction.GetBytes( value, value2 ) );
        }

        public bool LabelExists( string name, int lineNumber )
        {
            if( this.GetLabel( name, lineNumber ) != null )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches segments in list order and returns the first visible label with exactly this
        /// name (case-sensitive). Global labels are always visible; local and regional labels are
        /// visible only when IsInScope accepts lineNumber.
        /// </summary>
        public Label GetLabel( string name, int lineNumber )
        {
            foreach( Segment segment in this.Segments.Items )
            {
                foreach( Label label in segment.Labels )
                {
                    if( label.Name == name )
                    {
                        if( !label.IsLocal && !label.IsRegional )
                        {
                            return label;
                        }
                        else if( label.IsLocal && label.IsInScope( lineNumber ) )
                        {
                            return label;
                        }
                        else if( label.IsRegional && label.IsInScope( lineNumber ) )
                        {
                            return label;
                        }
                    }
                }
            }

            return null;
        }

        public Label AddLabel( LabelTypes type, string name, int value, int lineNumber )
        {
            if( name.Length < 2 || name == "@@" || this.LabelExists( name, lineNumber ) )
            {
                // Label name invalid or already exists
                return null;
            }

            Label label = new Label();

            label.Type = type;
            label.Name = name;
            label.Value = value;

            if( label.Name.StartsWith( "@@" ) )
            {
                label.IsRegional = true;
            }
            else if( label.Name.StartsWith( "@" ) )
            {
                label.IsLocal = true;
            }
            else
            {
                this.CloseLocalLabels( lineNumber );
            }

            label.LineNumberStart = this.LabelScopeStart;
            // 0 marks the scope as still open; CloseLocalLabels fills it in.
            label.LineNumberEnd = 0;

            this.Segments.Current.Labels.Add( label );

            // An address label in a segment without a defined address may be shifted later by
            // AdjustRelocatableLabels.
            if( !this.Segments.Current.AddressDefined && label.Type == LabelTypes.MemoryAddress )
            {
                label.IsRelocatable = true;
            }

            return label;
        }

        /// <summary>
        /// Closes open labels in every segment, not just the current one; regional labels stay open
        /// unless closeRegionalLabels is true. The new scope start applies to labels added
        /// afterwards.
        /// </summary>
        public void CloseLocalLabels( int lineNumber, bool closeRegionalLabels )
        {
            foreach( Segment segment in this.Segments.Items )
            {
                foreach( Label label in segment.Labels )
                {
                    if( label.IsLocal && label.LineNumberEnd == 0 )
                    {
                        label.LineNumberEnd = lineNumber;
                    }
                    else if( closeRegionalLabels && label.IsRegional && label.LineNumberEnd == 0 )
                    {
                        label.LineNumberEnd = lineNumber;
                    }
                }
            }

            this.LabelScopeStart = lineNumber;
        }

        public void CloseLocalLabels( int lineNumber )
        {
            this.CloseLocalLabels( lineNumber, false );
        }

        public bool HasRelocatableLabels( Segment segment )
        {
            foreach( Label label in segment.Labels )
            {
                if( label.Type == LabelTypes.MemoryAddress && label.IsRelocatable )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only relocatable address labels starting at or after lineNumber are shifted, so labels
        /// defined before an address change keep their values.
        /// </summary>
        public void AdjustRelocatableLabels( Segment segment, int lineNumber, int adjustment )
        {
            foreach( Label label in segment.Labels )
            {
                if(label.Type == LabelTypes.MemoryAddress && label.IsRelocatable && label.LineNumberStart >= lineNumber )
                {
                    label.Value += adjustment;
                }
            }
        }

        /// <summary>
        /// Lists only global labels; segment headings and blank separators appear only when there
        /// are several segments. Names are left-aligned in 20 columns, and values are shown as four
        /// lowercase hex digits.
        /// </summary>
        public void PrintGlobalLabels()
        {
            Console.WriteLine();
            Console.WriteLine( "**************************" );
            Console.WriteLine( "* Global Labels & Values *" );
            Console.WriteLine( "**************************" );

            foreach( Segment segment in this.Segments.Items )
            {
                if( segment.Labels.Count > 0 )
                {
                    if( this.Segments.Items.Count > 1 )
                    {
                        Console.WriteLine( string.Format( "Segment: {0}", segment.Name ) );
                    }

                    foreach( Label label in segment.Labels )
                    {
                        if( !label.IsLocal && !label.IsRegional )
                        {
                            Console.WriteLine( "{0,-20} ${1:x04}", label.Name, label.Value );
                        }
                    }

                    if( this.Segments.Items.Count > 1 )
                    {
                        Console.WriteLine( "" );
                    }
                }
            }

            Console.WriteLine();
        }

        /// <summary>
        /// A second breakpoint at an address already present is ignored along with its condition.
        /// Example: address 0x0800 with condition "A == 0" gives "break 0800 if A == 0".
        /// </summary>
        public void AddBreakpoint( int address, string condition )
        {
            if( !this.Breakpoints.Contains( address ) )
            {
                this.Breakpoints.Add( address );

                if( condition.Length > 0 )
                {
                    this.BreakpointStrings.Add( string.Format( "break {0:x04} if {1}", address, condition ) );
                }
                else
                {
                    this.BreakpointStrings.Add(string.Format("break {0:x04}", address));
                }
            }
        }

        public void AddBreakpoint( string condition )
        {
            this.AddBreakpoint( this.GetCurrentAddress(), condition );
        }

        /// <summary>
        /// Any previous moncommands.txt in the output directory is deleted first. A new one is
        /// written only when breakpoints exist, holding the breakpoint lines followed by one "al"
        /// line per global label, e.g. "al 0800 .main".
        /// </summary>
        public void SaveBreakpoints()
        {
            StringBuilder fileContent = new StringBuilder();

            string filename = Path.Combine( this.settings.OutputDirectory, "moncommands.txt" );

            File.Delete( filename );

            if( this.BreakpointStrings.Count > 0 )
            {
                foreach( string breakpointString in this.BreakpointStrings )
                {
                    fileContent.AppendLine( breakpointString );
                }

                foreach( Segment segment in this.Segments.Items )
                {
                    if( segment.Labels.Count > 0 )
                    {
                        foreach( Label label in segment.Labels )
                        {
                            if( !label.IsLocal && !label.IsRegional )
                            {
                                fileContent.AppendFormat( "al {0:x04} .{1}", label.Value, label.Name ).AppendLine();
                            }
                        }
                    }
                }

                FileHandler.SaveText( filename, fileContent.ToString(), Encoding.Default );
            }
        }
    }
}
