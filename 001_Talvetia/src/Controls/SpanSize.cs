/*
 * Three span sizes; their values follow declaration order, 0 to 2.
 */
using System;
namespace TalveTia.Controls
{
    public enum SpanSize
    {
        Single, Double, Quad

    }
}
