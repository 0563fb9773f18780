/*
 * Holds a list of per-item result records: a CSharpResponse starts with an empty list that callers
 * fill through Result, and each CSharpResult carries string identifiers, a message and a flag
 * exposed as an integer.
 */
using System.Collections.Generic;
namespace InternalHooks
{
    public class CSharpResponse
    {
        private List<CSharpResult> _resultList;

        public CSharpResponse()
        {
            _resultList = new List<CSharpResult>();
        }
        /// <summary>
        /// There is no setter and the list is created in the constructor, so callers add to this
        /// same list rather than replacing it.
        /// </summary>
        public List<CSharpResult> Result
        {
            get { return this._resultList;  }
        }
    }
    public class CSharpResult
    {
        private string _xmlControlNumber;
        private string _uid;
        private string _zenlavoDocumentNumber;
        private string _resultMessage;
        private bool _isResult;

        public CSharpResult()
        {

            // Strings start empty rather than null, so readers need no null checks.
            _xmlControlNumber = string.Empty;
            _uid = string.Empty;
            _zenlavoDocumentNumber = string.Empty;
            _resultMessage = string.Empty;
            _isResult = false;
        }

        public string XMLControlNumber { get => _xmlControlNumber; set => _xmlControlNumber = value; }
        public string UID { get => _uid; set => _uid = value; }
        public string ZENLAVODocumentNumber { get => _zenlavoDocumentNumber; set => _zenlavoDocumentNumber = value; }
        public string ResultMessage { get => _resultMessage; set => _resultMessage = value; }
        /// <summary>
        /// Stored as a bool but read and written as 0 or 1; setting any value other than 1, such as
        /// 2, stores false and reads back 0.
        /// </summary>
        public int IsResult {
            get
            {
                return _isResult ? 1 : 0;
            }
            set
            {
                _isResult = value==1;
            }
        }
    }
}
