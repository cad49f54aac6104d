/*
 * Context kinds numbered from 0; CONTEXT_TYPE_SIZE, declared last, equals their count, 5.
 */
namespace Jalvefen.Windows.Konfort.Contracts.Enums
{
    public enum ContextType
    {
        CTXT_SERVICE = 0
        , CTXT_READ_STATUS
        , CTXT_WRITE_STATUS
        , CTXT_LOCAL_TASK
        , CTXT_TEST
        , CONTEXT_TYPE_SIZE
    }
}
