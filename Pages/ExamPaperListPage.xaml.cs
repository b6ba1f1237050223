#pragma warning disable CS1591
using System;
using KidsSafeDesktop.Models;
using KidsSafeDesktop.Services;
using Microsoft.Maui.Controls;

namespace KidsSafeDesktop.Pages;

public partial class ExamPaperListPage : ContentPage
{
    private readonly int _grade;

    public ExamPaperListPage(int grade)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        _grade = grade;
        TitleLabel.Text = GradeName(grade) + " · 模拟考试";
        HintLabel.Text = "选一套卷子，按顺序做完再交卷，会帮你打分并讲解错题～";
        LoadPapers();
    }

    private void LoadPapers()
    {
        var papers = QuestionBank.Instance.Papers(_grade);
        PaperList.ItemsSource = papers;
        // With no papers, the CollectionView shows its EmptyView and the hint is swapped to
        // suggest other practice.
        if (papers.Count == 0)
        {
            HintLabel.Text = "这个年级的模拟卷还在整理中，先练练口算吧～";
        }
    }

    private void OnPaperTapped(object? sender, TappedEventArgs e)
    {
        // The tap is attached to each card's Frame, so the sender's BindingContext is the
        // ExamPaper that the template rendered; anything else is ignored.
        if (sender is BindableObject bo && bo.BindingContext is ExamPaper p)
        {
            Navigation.PushAsync(new ExamPage(p));
        }
    }

    private async void OnBack(object? sender, EventArgs e) => await Navigation.PopAsync();

    /// <summary>
    /// Grades 7–9 map to junior-high names; any other value falls back to "{grade} 年级", e.g. 10
    /// gives "10 年级".
    /// </summary>
    internal static string GradeName(int grade) => grade switch
    {
        1 => "一年级",
        2 => "二年级",
        3 => "三年级",
        4 => "四年级",
        5 => "五年级",
        6 => "六年级",
        7 => "初一",
        8 => "初二",
        9 => "初三",
        _ => $"{grade} 年级"
    };
}
