/*
 * Attribute that stores a FlawValueUnitType, given once to the constructor and readable only
 * afterwards.
 */
using System;

namespace DaldeZo.Common.Dto
{
    public class FlawValueUnitAttribute : Attribute
    {
        public FlawValueUnitAttribute(FlawValueUnitType flawValueUnitType)
        {
            this.FlawValueUnitType = flawValueUnitType;
        }
        public FlawValueUnitType FlawValueUnitType { get; }
    }
}
