/*
 * Two LayoutStrategy implementations split the agent dictionary, in its enumeration order, into
 * consecutive rows. Each full row, and then any remainder, goes to ArrangeRange with its row
 * number and start index. One strategy derives the row length from the agent count and uses no
 * spacing; the other uses a configured length and spacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Geometry;

namespace Game
{
    public sealed class SquareRootArrangement : LayoutStrategy
    {
        public override void Layout( AffineTransform center, Dictionary<Binding,AffineTransform> offsets )
        {
            var lookup = offsets.ToArray();
            var agentCount = lookup.Length;
            // The row length is floor(sqrt(n)) + 1; with 10 agents it is 4, giving rows of 4, 4
            // and 2 that start at indices 0, 4 and 8.
            var rowlength = (int)Math.Sqrt(agentCount) + 1;
            var idx = 0;
            var row = 0;
            // An empty dictionary gives a row length of 1 and never enters the loop or the final
            // call.
            while( agentCount > rowlength )
            {
                ArrangeRange( center,offsets,lookup,row,idx,rowlength,0 );
                agentCount -= rowlength;
                idx += rowlength;
                row++;
            }
            if ( agentCount > 0 )
                ArrangeRange( center,offsets,lookup,row,idx,agentCount,0 );
        }
    }


    public sealed class FixedSpacingArrangement : LayoutStrategy
    {
        private int _rowLength;
        private float _rowSpacing;

        public FixedSpacingArrangement( int length, float spacing ) : base()
        {
            _rowSpacing = spacing;
            _rowLength = length;
        }

        public override void Layout( AffineTransform center, Dictionary<Binding,AffineTransform> offsets )
        {
            var idx = 0;
            var lookup = offsets.ToArray();
            var agentCount = lookup.Length;

            var row = 0;
            // A row length of 0 or below skips the loop, so all agents go into row 0; with length
            // 3, seven agents give rows of 3, 3 and 1.
            if ( _rowLength > 0 )
            {
                while( agentCount > _rowLength )
                {
                    ArrangeRange( center,offsets,lookup,row,idx,_rowLength,_rowSpacing );
                    agentCount -= _rowLength;
                    idx += _rowLength;
                    row++;
                }
            }
            if ( agentCount > 0 )
                ArrangeRange( center,offsets,lookup,row,idx,agentCount,_rowSpacing );
        }
    }
}
