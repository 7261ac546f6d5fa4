/*
 * Picks the data template for an answer-option accuracy item: a Custom question type gets
 * CustomTemplate and every other type gets CommonTemplate. Items of any other kind fall back to
 * the base selector.
 */
namespace jaltatro.CommonControl.Question
{
    using System.Windows;
    using System.Windows.Controls;
    using jaltatro.Entity.Question;
    using jaltatro.Help;

    /// <summary>
    /// 选项模板选择类，根据情况选择合适的模板
    /// </summary>
    public class OptionAccuracyDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// 默认模板
        /// </summary>
        public DataTemplate CommonTemplate { get; set; }

        /// <summary>
        /// 自定义模板
        /// </summary>
        public DataTemplate CustomTemplate { get; set; }

        /// <summary>
        /// 选择要显示的样式
        /// </summary>
        /// <param name="item">选项题正答率实体</param>
        /// <param name="container">实体容器</param>
        /// <returns>适用样式</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is OptionAccuracyEntity optionAccuracy)
            {
                // If the chosen template property was never set, null is returned for that item.
                if (optionAccuracy.QuestionType == QuestionType.Custom)
                    return this.CustomTemplate;
                else
                    return this.CommonTemplate;
            }

            // Null and non-entity items reach the base DataTemplateSelector, which by default
            // returns no template.
            return base.SelectTemplate(item, container);
        }
    }
}
