/*
 * Bundles a flat list of variables with a list of repeated-variable groups, both starting empty
 * rather than null.
 */
using System.Collections.Generic;

namespace WelnoTix.ObjectExtensions
{
    public enum VariableType
    {
        Text, Barcode_Code39, InlineImage, WebImage
    }


    public class VariableContainer
    {
        public List<Variable> Variables { get; set; } = new List<Variable>();
        public List<RepeatedVariable> RepeatedVariables { get; set; } = new List<RepeatedVariable>();

    }







}
