/*
 * Works out an entity's grade by adding up the grade totals of its parts, so an entity with no
 * parts scores zero.
 */
namespace LORVIVIO.TechArt.Cutscene.Grading.Analysis
{
    public static class EntityExtensions
    {
        #region Extension Methods

        public static float GetGradeValue(this Entity TargetEntity)
        {
            float GradeValue = 0;

            foreach (EntityPart CurrentEntityPart in TargetEntity.EntityPartDictionary.Values)
            {
                GradeValue += CurrentEntityPart.GetGradeValue();
            }

            return GradeValue;
        }

        #endregion
    }
}
