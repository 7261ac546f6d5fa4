/*
 * Builds and edits the answer options of a question, picking the option set from QuestionType.
 * InitOptionList runs on Loaded and whenever QuestionType changes. It fills OptionList with
 * letters for Choose, two fixed answers for Judge, or blank or saved entries for Custom.
 * RefreshOptionView4TwoLine then splits OptionList into the two row collections that the XAML
 * shows. The add and subtract buttons change OptionList and raise OnOptionListChanged, while
 * Custom option sets are saved into CustomOptionsList by AddCustomOptionToList and reloaded from a
 * popup. selectedCustomOptionItem tracks which saved set is being edited and is cleared on every
 * re-initialisation.
 */
using jaltatro.CommonControl.Question;
using jaltatro.Entity.Question;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace jaltatro.CommonControl.Question
{
    /// <summary>
    /// QuestionOptionControl.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionOptionControl : UserControl
    {
        #region 依赖属性
        /// <summary>
        /// Defaults to true. InitCustomOption is the only path here that sets it to false, which is
        /// what lets option texts be edited.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(QuestionOptionControl), new PropertyMetadata(true));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Set to true only for Custom questions that already have at least one saved option set,
        /// or once the first set is saved.
        /// </summary>
        public static readonly DependencyProperty IsShowCustomOptionListProperty =
           DependencyProperty.Register("IsShowCustomOptionList", typeof(bool), typeof(QuestionOptionControl), new PropertyMetadata(false));
        public bool IsShowCustomOptionList
        {
            get { return (bool)GetValue(IsShowCustomOptionListProperty); }
            set { SetValue(IsShowCustomOptionListProperty, value); }
        }

        /// <summary>
        /// False only for Judge questions, whose two answers are fixed; BtnAdd_Click also adds
        /// nothing for Judge.
        /// </summary>
        public static readonly DependencyProperty CanAddSubtractProperty =
            DependencyProperty.Register("CanAddSubtract", typeof(bool), typeof(QuestionOptionControl), new PropertyMetadata(true));
        public bool CanAddSubtract
        {
            get { return (bool)GetValue(CanAddSubtractProperty); }
            set { SetValue(CanAddSubtractProperty, value); }
        }

        /// <summary>
        /// Default is Choose. Changing the type rebuilds the whole option list through
        /// QuestionTypeChanged, discarding the current options.
        /// </summary>
        public static readonly DependencyProperty QuestionTypeProperty =
            DependencyProperty.Register("QuestionType", typeof(QuestionType), typeof(QuestionOptionControl),
            new FrameworkPropertyMetadata(QuestionType.Choose, FrameworkPropertyMetadataOptions.AffectsArrange, new PropertyChangedCallback(QuestionTypeChanged)));
        public QuestionType QuestionType
        {
            get { return (QuestionType)GetValue(QuestionTypeProperty); }
            set { SetValue(QuestionTypeProperty, value); }
        }

        private static void QuestionTypeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is QuestionOptionControl)
            {
                QuestionOptionControl questionOptionControl = sender as QuestionOptionControl;
                questionOptionControl.InitOptionList();
            }
        }
        #endregion

        public QuestionOptionControl()
        {
            InitializeComponent();
            // The XAML binds to this control's own properties such as OptionListFirst, so the
            // control is its own data context; this overrides any inherited DataContext.
            this.DataContext = this;
            this.Loaded += QuestionOptionControl_Loaded;
        }

        private void QuestionOptionControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, and each time it
            // resets the options to the defaults for the current type.
            InitOptionList();
        }

        /// <summary>
        /// Handlers receive a snapshot list of OptionList. It is raised only by the add and
        /// subtract buttons, not by initialisation or by picking a saved custom set.
        /// </summary>
        public delegate void OptionListChangedHandler(List<QuestionOptionEntity> lstOptions);
        /// <summary>
        /// Forwarded from OptionItem_CheckedChanged for every question type, after the Judge
        /// exclusivity step.
        /// </summary>
        public event RoutedEventHandler OptionItemCheckedChanged;
        public event OptionListChangedHandler OnOptionListChanged;

        #region 属性
        /// <summary>
        /// 最大选项数量
        /// </summary>
        int MAX_OPTION_COUNT = 8;
        /// <summary>
        /// 最小选项数量
        /// </summary>
        int MIN_OPTION_COUNT = 2;
        /// <summary>
        /// 默认选项数量
        /// </summary>
        int DEFAULT_OPTION_COUNT = 4;

        /// <summary>
        /// 当前选中的定制项
        /// </summary>
        CustomOptionsCollectionItem selectedCustomOptionItem;

        /// <summary>
        /// 选项实体
        /// </summary>
        public ObservableCollection<QuestionOptionEntity> OptionList { get; private set; } = new ObservableCollection<QuestionOptionEntity>();

        /// <summary>
        /// 一行显示（等于或少于6项）
        /// </summary>
        public ObservableCollection<QuestionOptionEntity> OptionListFirst { get; private set; } = new ObservableCollection<QuestionOptionEntity>();

        /// <summary>
        /// 第二行显示（超过6项）
        /// </summary>
        public ObservableCollection<QuestionOptionEntity> OptionListSecond { get; private set; } = new ObservableCollection<QuestionOptionEntity>();

        /// <summary>
        /// 定制的Option集合
        /// </summary>
        public ObservableCollection<CustomOptionsCollectionItem> CustomOptionsList { get; private set; } = new ObservableCollection<CustomOptionsCollectionItem>();
        /// <summary>
        /// Eight letters, one per allowed option, so chooseOptions[Count] in BtnAdd_Click stays in
        /// range while Count is below MAX_OPTION_COUNT (8).
        /// </summary>
        string[] chooseOptions = new string[] { "A", "B", "C", "D", "E", "F", "G", "H" };
        /// <summary>
        /// Judge uses exactly these two entries, and OptionItem_CheckedChanged relies on them being
        /// OptionList[0] and OptionList[1].
        /// </summary>
        string[] judgeOptions = new string[] { "对", "错" };
        #endregion

        #region 公开函数

        /// <summary>
        /// 检查定制项是否都有文字
        /// </summary>
        public bool CheckCustomOption()
        {
            // Non-Custom types have fixed texts, so they always pass.
            if (QuestionType == QuestionType.Custom)
            {
                // Trim means an option holding only spaces counts as empty. An empty OptionList
                // passes because All is true when there are no elements.
                bool flag = OptionList.ToList().All(op => !string.IsNullOrEmpty(op.Content.Trim()));
                return flag;
            }
            return true;
        }

        /// <summary>
        /// 将当前项添加到定制集合
        /// </summary>
        public void AddCustomOptionToList()
        {
            if (QuestionType == QuestionType.Custom)
            {
                // Nothing is saved while any custom option is blank.
                if (!CheckCustomOption())
                {
                    return;
                }
                // No set is being edited (a fresh start, or after BtnNewCustom_Click), so a new
                // entry is appended and becomes the edited one.
                if (selectedCustomOptionItem == null)
                {
                    // ToList copies the list but not the entities, so the saved item and
                    // OptionList share the same option objects.
                    CustomOptionsCollectionItem customOptionsCollectionItem = new CustomOptionsCollectionItem
                    {
                        OptionList = OptionList.ToList()
                    };
                    CustomOptionsList.Add(customOptionsCollectionItem);
                    selectedCustomOptionItem = customOptionsCollectionItem;
                    ckbCustomOptionList.Content = selectedCustomOptionItem.OptionsText;
                    // The first saved set makes the saved-set list appear.
                    IsShowCustomOptionList = true;
                }
                else
                {
                    // Overwrites the edited set in place instead of adding a duplicate.
                    selectedCustomOptionItem.OptionList = OptionList.ToList();
                    ckbCustomOptionList.Content = selectedCustomOptionItem.OptionsText;
                }
            }
        }

        /// <summary>
        /// 返回正确答案选项
        /// </summary>
        public List<QuestionOptionEntity> GetRightAnswerOptionList()
        {
            if (OptionList == null)
            {
                return new List<QuestionOptionEntity>();
            }
            // Keeps option order; e.g. with A to D and B and D marked right, the result is [B, D].
            return OptionList.ToList().FindAll(item => item.IsRightAnswer == true);
        }

        /// <summary>
        /// 结束编辑状态
        /// </summary>
        public void EndEdit()
        {
            // Only Custom options are editable, so other types have nothing to end.
            if (QuestionType == QuestionType.Custom)
            {
                if (lbOptionsFirst.Items != null && lbOptionsFirst.Items.Count > 0)
                {
                    foreach (object rowItem in lbOptionsFirst.Items)
                    {
                        // Each row's ListBoxItem is looked up and searched for
                        // EditableRectCheckBox controls; only the first match in a row is checked.
                        ListBoxItem item = lbOptionsFirst.ItemContainerGenerator.ContainerFromItem(rowItem) as ListBoxItem;
                        List<EditableRectCheckBox> lstControl = Common.ElementUIUtils.FindVisualChild<EditableRectCheckBox>(item);
                        if (lstControl != null && lstControl.Count > 0)
                        {
                            EditableRectCheckBox cb = lstControl[0];
                            if (cb.IsEdit)
                            {
                                cb.Focus();
                                // Focus goes to the first option still in edit mode and this row's
                                // scan stops. The second row is scanned separately, so two
                                // controls may be focused in turn.
                                break;
                            }
                        }
                    }
                }

                // The second row is searched only when it is visible and non-empty; with at most 8
                // options it holds options 7 and 8.
                if (lbOptionsSecond.Visibility == Visibility.Visible && lbOptionsSecond.Items != null && lbOptionsSecond.Items.Count > 0)
                {
                    foreach (object rowItem in lbOptionsSecond.Items)
                    {
                        ListBoxItem item = lbOptionsSecond.ItemContainerGenerator.ContainerFromItem(rowItem) as ListBoxItem;
                        List<EditableRectCheckBox> lstControl = Common.ElementUIUtils.FindVisualChild<EditableRectCheckBox>(item);
                        if (lstControl != null && lstControl.Count > 0)
                        {
                            EditableRectCheckBox cb = lstControl[0];
                            if (cb.IsEdit)
                            {
                                cb.Focus();
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region 内部函数
        /// <summary>
        /// 出初始化选项集合
        /// </summary>
        public void InitOptionList()
        {
            // Clearing the selection means a later AddCustomOptionToList creates a new saved set,
            // unless InitCustomOption reselects the first one.
            selectedCustomOptionItem = null;
            ckbCustomOptionList.Content = "";
            // Any other QuestionType value leaves OptionList and the rows unchanged.
            switch (QuestionType)
            {
                case QuestionType.Choose:
                    InitChooseOption();
                    break;
                case QuestionType.Judge:
                    InitJudgeOption();
                    break;
                case QuestionType.Custom:
                    InitCustomOption();
                    break;
            }
        }
        /// <summary>
        /// 初始化选择题选项
        /// </summary>
        private void InitChooseOption()
        {
            IsReadOnly = true;
            IsShowCustomOptionList = false;
            CanAddSubtract = true;

            // OptionList is cleared and refilled, never replaced.
            OptionList.Clear();
            int index = 0;
            // Starts with four options, A to D, indexed 0 to 3.
            for (int i = 0; i < DEFAULT_OPTION_COUNT; i++)
            {
                string content = chooseOptions[i];
                QuestionOptionEntity optionItem = new QuestionOptionEntity(QuestionType.Choose)
                {
                    Index = index++,
                    Content = content
                };
                OptionList.Add(optionItem);
            }
            RefreshOptionView4TwoLine(OptionList);
        }

        /// <summary>
        /// 初始化判断题选项
        /// </summary>
        private void InitJudgeOption()
        {
            IsReadOnly = true;
            IsShowCustomOptionList = false;
            // Judge options are fixed at two.
            CanAddSubtract = false;

            OptionList.Clear();
            int index = 0;
            foreach (string judgeOption in judgeOptions)
            {
                QuestionOptionEntity optionItem = new QuestionOptionEntity(QuestionType.Judge)
                {
                    Index = index++,
                    Content = judgeOption
                };
                OptionList.Add(optionItem);
            }
            RefreshOptionView4TwoLine(OptionList);
        }

        /// <summary>
        /// 初始化定制选项
        /// </summary>
        private void InitCustomOption()
        {
            IsReadOnly = false;
            CanAddSubtract = true;
            // The saved-set list is offered only when at least one set exists.
            IsShowCustomOptionList = CustomOptionsList.Count > 0;

            OptionList.Clear();
            // Without saved sets, starts with two blank options indexed 0 and 1, the minimum the
            // subtract button allows.
            if (CustomOptionsList.Count == 0)
            {
                QuestionOptionEntity optionItem = new QuestionOptionEntity(QuestionType.Custom)
                {
                    Index = 0,
                    Content = ""
                };
                OptionList.Add(optionItem);
                optionItem = new QuestionOptionEntity(QuestionType.Custom)
                {
                    Index = 1,
                    Content = ""
                };
                OptionList.Add(optionItem);
            }
            else
            {
                // Otherwise the first saved set is loaded and selected, so AddCustomOptionToList
                // writes edits back into it. Its entities are shared, not copied.
                CustomOptionsCollectionItem firstItem = CustomOptionsList[0];
                foreach (QuestionOptionEntity option in firstItem.OptionList)
                {
                    OptionList.Add(option);
                }
                selectedCustomOptionItem = firstItem;
                ckbCustomOptionList.Content = firstItem.OptionsText;
            }
            RefreshOptionView4TwoLine(OptionList);
        }

        /// <summary>
        /// 刷新选项界面显示为两行
        /// </summary>
        private void RefreshOptionView4TwoLine(ObservableCollection<QuestionOptionEntity> optionList)
        {
            OptionListFirst.Clear();
            OptionListSecond.Clear();
            // Up to six options fit on the first row. For example, 8 options put indexes 0 to 5 on
            // the first row and 6 to 7 on the second.
            if (optionList.Count <= 6)
            {
                foreach (QuestionOptionEntity item in optionList)
                {
                    OptionListFirst.Add(item);
                }
            }
            else
            {
                for (int i = 0; i < optionList.Count; i++)
                {
                    QuestionOptionEntity option = optionList[i];
                    // i <= 5 selects the first six items.
                    if (i <= 5)
                    {
                        OptionListFirst.Add(option);
                    }
                    else
                    {
                        OptionListSecond.Add(option);
                    }
                }
            }
        }

        /// <summary>
        /// 点击减号
        /// </summary>
        private void BtnSubtract_Click(object sender, RoutedEventArgs e)
        {
            // Never goes below two options, and always removes the last one, so Index values stay
            // 0 to Count-1.
            if (OptionList.Count > MIN_OPTION_COUNT)
            {
                OptionList.RemoveAt(OptionList.Count - 1);
                RefreshOptionView4TwoLine(OptionList);
                OnOptionListChanged?.Invoke(OptionList.ToList());
            }
        }

        /// <summary>
        /// 点击加号
        /// </summary>
        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // At eight options the click is ignored.
            if (OptionList.Count >= MAX_OPTION_COUNT)
            {
                return;
            }
            // The new option's Index is the current count; e.g. four options give Index 4 and
            // letter E.
            int index = OptionList.Count;
            // Judge matches neither branch and adds nothing.
            if (QuestionType == QuestionType.Choose)
            {
                string content = chooseOptions[index];
                QuestionOptionEntity optionItem = new QuestionOptionEntity(QuestionType.Choose)
                {
                    Index = index,
                    Content = content
                };
                OptionList.Add(optionItem);
                RefreshOptionView4TwoLine(OptionList);
                OnOptionListChanged?.Invoke(OptionList.ToList());
            }
            else if (QuestionType == QuestionType.Custom)
            {
                QuestionOptionEntity optionItem = new QuestionOptionEntity(QuestionType.Custom)
                {
                    Index = index,
                    Content = ""
                };
                OptionList.Add(optionItem);
                RefreshOptionView4TwoLine(OptionList);
                OnOptionListChanged?.Invoke(OptionList.ToList());
            }
        }

        /// <summary>
        /// 点击定制列表组件关闭事件
        /// </summary>
        private void PopupCustomOptionList_Closed(object sender, EventArgs e)
        {
            // Keeps the toggle unchecked once the popup closes, however it was closed.
            ckbCustomOptionList.IsChecked = false;
        }

        /// <summary>
        /// 创建一种新的定制
        /// </summary>
        private void BtnNewCustom_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection makes the next AddCustomOptionToList append a new saved set
            // instead of overwriting the current one. Nothing is saved here and
            // OnOptionListChanged is not raised.
            selectedCustomOptionItem = null;
            ckbCustomOptionList.IsChecked = false;
            OptionList.Clear();
            QuestionOptionEntity optionItem = new QuestionOptionEntity(QuestionType.Custom)
            {
                Index = 0,
                Content = ""
            };
            OptionList.Add(optionItem);
            optionItem = new QuestionOptionEntity(QuestionType.Custom)
            {
                Index = 1,
                Content = ""
            };
            OptionList.Add(optionItem);
            RefreshOptionView4TwoLine(OptionList);
        }

        /// <summary>
        /// 定制集合项被选中
        /// </summary>
        private void CustomItem_Click(object sender, RoutedEventArgs e)
        {
            // Closes the popup even when the Tag is not a saved set.
            ckbCustomOptionList.IsChecked = false;
            Button button = sender as Button;
            // The button's Tag carries the saved set it stands for.
            if (button.Tag != null && button.Tag is CustomOptionsCollectionItem)
            {
                OptionList.Clear();
                CustomOptionsCollectionItem dataItem = button.Tag as CustomOptionsCollectionItem;
                // Loads the saved set's own entities, so later edits change that saved set
                // directly.
                foreach (QuestionOptionEntity option in dataItem.OptionList)
                {
                    OptionList.Add(option);
                }
                RefreshOptionView4TwoLine(OptionList);
                selectedCustomOptionItem = dataItem;
                ckbCustomOptionList.Content = dataItem.OptionsText;
            }
        }
        /// <summary>
        /// 选中状态改变
        /// </summary>
        private void OptionItem_CheckedChanged(object sender, RoutedEventArgs e)
        {
            //判断题选项只能选择其中1项
            if (QuestionType == QuestionType.Judge)
            {
                EditableRectCheckBox checkbox = sender as EditableRectCheckBox;
                // Only a newly checked box whose Tag is an option is handled.
                if (checkbox != null && checkbox.IsChecked == true && checkbox.Tag != null && checkbox.Tag is QuestionOptionEntity)
                {
                    QuestionOptionEntity option = checkbox.Tag as QuestionOptionEntity;
                    // Reference comparison against the two Judge options. Checking one clears
                    // IsRightAnswer on the other, making the pair mutually exclusive.
                    if (option == OptionList[0])
                    {
                        OptionList[1].IsRightAnswer = false;
                    }
                    else if (option == OptionList[1])
                    {
                        OptionList[0].IsRightAnswer = false;
                    }
                }
            }

            // Raised for every question type, after any Judge adjustment.
            OptionItemCheckedChanged?.Invoke(sender, e);
        }

        #endregion

    }
}
