/*
 * Immutable record pairing an Id with a display name, compared by value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Services.Navigation;

namespace PrinoZo.Views.ContasReceber;

public sealed record OpcaoFiltroContaReceber(
    Guid Id,
    string Nome);
