/*
 * Stand-in for the maker's InstInterface library: a prerequisite of a product, checked by Define.
 */
namespace InstInterface.Requirements
{
    public abstract class ProductRequirement
    {
        public bool IsAvailable { get; protected set; }

        public string WarningText { get; protected set; }

        /// <summary>
        /// Where the missing software can be had.
        /// </summary>
        public string ExternalLink { get; protected set; }

        /// <summary>
        /// When set, Define only checks and installs nothing.
        /// </summary>
        public bool NoAddSoftware { get; set; }

        /// <summary>
        /// When set, no requirement after this one is checked.
        /// </summary>
        public bool BreakProccess { get; protected set; }

        public bool NeedReboot { get; protected set; }

        /// <summary>
        /// Checks the requirement and sets IsAvailable.
        /// </summary>
        public abstract void Define();

        /// <summary>
        /// A requirement of the same kind asked by several products is the same requirement.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType();
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }
    }
}
