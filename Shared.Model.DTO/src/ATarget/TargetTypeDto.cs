/*
 * Pairs a target type's Guid identifier with its name.
 */
using System;

namespace Shared.Model.DTO.ATarget
{
    public class TargetTypeDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
