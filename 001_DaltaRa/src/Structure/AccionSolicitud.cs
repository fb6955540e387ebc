/*
 * Property bag that ties a request id to a workflow, its instance and state machine, plus
 * currentTask and nextTask names and the action's code, category and URL path.
 */
namespace DaltaRa.Structure
{
    public class AccionSolicitud
    {
        public int idSolicitud { get; set; }
        public int idWorkflow { get; set; }
        public int idWorkflowInstance { get; set; }
        public int idWorkflowStateMachine { get; set; }
        public string currentTask { get; set; }
        public string nextTask { get; set; }
        public string actionCode { get; set; }
        public string actionCategory { get; set; }
        public string urlPathAction { get; set; }
    }
}
