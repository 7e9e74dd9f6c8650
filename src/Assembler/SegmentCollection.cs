/*
 * Holds the ordered list of segments, looked up by case-insensitive name, plus the one marked
 * Current for writing. At save time, empty segments are dropped first. All remaining segments are
 * then merged into one memory image in list order, so a later segment's bytes win where addresses
 * collide, and the overlap is flagged.
 */
using System;
using System.Collections.Generic;

namespace Assembler
{
    public class SegmentCollection
    {
        public Segment Current { get; set; }

        public List<Segment> Items = new List<Segment>();

        public SegmentCollection()
        {
        }

        /// <summary>
        /// Rejects names already present under any letter case, and empty names. item must not be
        /// null, since its Name is read first.
        /// </summary>
        public bool Add( Segment item )
        {
            if( this.Items == null || this.Contains( item.Name ) || item.Name.Length == 0 )
            {
                return false;
            }

            this.Items.Add( item );

            return true;
        }

        public void Clear()
        {
            this.Items.Clear();
        }

        public bool Contains( string name )
        {
            if( this.Get( name ) != null )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both sides are lowercased, so "CODE" finds a segment named "Code"; Find returns the
        /// first match or null.
        /// </summary>
        public Segment Get( string name )
        {
            name = name.ToLowerInvariant();

            return this.Items.Find( delegate( Segment itemData )
            {
                return ( itemData.Name.ToLowerInvariant() == name );
            } );
        }

        /// <summary>
        /// An empty collection counts as empty memory.
        /// </summary>
        public bool IsMemoryEmpty()
        {
            foreach( Segment segment in this.Items )
            {
                if( !segment.Memory.IsEmpty )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removals are gathered first because removing from Items inside its own foreach would
        /// throw InvalidOperationException. The segment named exactly "Code" is kept even when it
        /// has no bytes and no labels.
        /// </summary>
        public void RemoveEmpty()
        {
            List<Segment> removedSegments = new List<Segment>();

            foreach( Segment segment in this.Items )
            {
                if( segment.Memory.IsEmpty && segment.Labels.Count == 0 && segment.Name != "Code" )
                {
                    removedSegments.Add( segment );
                }
            }

            foreach( Segment segment in removedSegments )
            {
                this.Items.Remove( segment );
            }

            removedSegments.Clear();
        }

        /// <summary>
        /// The merged segment gets the largest member size, so every member's addresses fit its
        /// buffer; with no members, the size 0 is raised to 4 KB by SegmentMemory. Only bytes
        /// marked as written are copied, so unwritten gaps inside one segment's range do not
        /// overwrite another segment's data.
        /// </summary>
        public Segment GetMergedSegment()
        {
            Segment mergedSegment = new Segment();
            mergedSegment.SetMemory( this.GetMaxMemorySizeKB(), 0 );

            foreach( Segment itemSegment in this.Items )
            {
                byte outputByte = 0x00;
                int segmentStartAddress = itemSegment.Memory.DataStartAddress;
                int segmentDataLength = itemSegment.Memory.DataLength;

                if( segmentDataLength > 0 )
                {
                    // Copy only the used segment data bytes.
                    for( int bufferAddress = segmentStartAddress; 
                        bufferAddress < (segmentStartAddress + segmentDataLength); 
                        bufferAddress++ )
                    {
                        if( itemSegment.Memory.IsSet( bufferAddress ) )
                        {
                            outputByte = itemSegment.Memory.GetByte( bufferAddress );

                            // In case there is overlap
                            if( mergedSegment.Memory.IsSet( bufferAddress ) )
                            {
                                mergedSegment.MemoryOverlap = true;
                            }

                            mergedSegment.Memory.SetByte( bufferAddress, outputByte );
                        }
                    }
                }
            }

            return mergedSegment;
        }

        public int GetMaxMemorySizeKB()
        {
            int maxMemorySize = 0;

            foreach( Segment s in this.Items )
            {
                if( s.Memory.MemorySizeKB > maxMemorySize )
                {
                    maxMemorySize = s.Memory.MemorySizeKB;
                }
            }

            return maxMemorySize;
        }
    }
}
