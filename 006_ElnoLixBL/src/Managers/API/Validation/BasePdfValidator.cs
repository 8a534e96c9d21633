using ElnoLix.DL;
using ElnoLix.PDF;

namespace ElnoLix.BL.Managers.API.Validation
{
    public abstract class BasePdfValidator : BaseManager, IPostItemValidator
    {
        /// <summary>
        /// The PDF helper shared by all validators. Each one checks a single part of the document.
        /// </summary>
        protected IPDFActions pdfManipulator;

        public BasePdfValidator(IPDFActions manipulator)
        {
            pdfManipulator = manipulator;
        }

        /// <summary>
        /// For unit test purpose to overcome existing mu for output dir name
        /// </summary>
        /// <param name="manipulator"></param>
        /// <param name="elnoLixContext"></param>
        public BasePdfValidator(IPDFActions manipulator, ElnoLixContext elnoLixContext) : base(elnoLixContext)
        {
            pdfManipulator = manipulator;
        }

        /// <summary>
        /// Returns an error with no code when the document passes. The validators report failures
        /// and never throw for them.
        /// </summary>
        public abstract Model.PostItemError Validate(Model.PostItemProcessInfo documentInfo);
    }
}
