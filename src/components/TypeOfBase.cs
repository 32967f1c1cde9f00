/*
 * Two-valued enumeration with SAO as zero and SOED as one.
 */
namespace CommonLib.components
{
    public enum TypeOfBase { SAO, SOED }
}
