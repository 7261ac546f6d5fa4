/*
 * Chooses the row template for an option: Custom options get CustomTemplate, any other
 * QuestionOptionEntity gets CommonTemplate, and other items fall back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonControl.Question
{
    public class QuestionOptionDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// An unset template is returned as null.
        /// </summary>
        public DataTemplate CommonTemplate { get; set; }
        public DataTemplate CustomTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Entity.Question.QuestionOptionEntity)
            {
                Entity.Question.QuestionOptionEntity data = item as Entity.Question.QuestionOptionEntity;
                if (data.QuestionType == QuestionType.Custom)
                {
                    return CustomTemplate;
                }
                else
                {
                    return CommonTemplate;
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
