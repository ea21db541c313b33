/*
 * Kind of project, one of three, held in Project.Type.
 */
namespace GarraBex.Models;

public enum ProjectType
{
    Appraisal,
    Resale,
    AppraiseNow
}
