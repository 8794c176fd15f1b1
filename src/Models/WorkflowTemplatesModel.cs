/*
 * Describes one workflow template: name, image, description, URL, categories, client and creator,
 * all as strings. AddWorkflowService.GetWFTemplates fills a list of these from the Table1 array of
 * the server reply.
 */
namespace ZalriTix.Models
{
    public class WorkflowTemplatesModel
    {
        public string Name
        {
            get;
            set;
        }
        public string Image
        {
            get;
            set;
        }
        public string Desc
        {
            get;
            set;
        }
        public string Url
        {
            get;
            set;
        }
        public string Categories
        {
            get;
            set;
        }
        public string Client
        {
            get;
            set;
        }
        public string Createdby
        {
            get;
            set;
        }
    }
}
