/*
 * A form element whose Type always reports DataSelector; it adds nothing else to its base.
 */
using JalleTro.Core.Extensions;
using JalleTro.Engine.Evaluator.Dates;
using JalleTro.Exceptions;
using System;


namespace JalleTro.Engine.Wrapper
{
    public class FormElementDataSelector : FormElementBase
    {
        public override FormElementType Type => FormElementType.DataSelector;
    }
}
