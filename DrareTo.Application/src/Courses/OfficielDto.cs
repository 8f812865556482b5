/*
 * Immutable record holding a race official's role, name, regional committee and qualification.
 */
using DrareTo.Domain.Enums;

namespace DrareTo.Application.Courses;

/// <summary>
/// As a positional record, equality compares all four values.
/// </summary>
public sealed record OfficielDto(
    RoleOfficiel  Role,
    string        NomPrenom,
    string        ComiteRegional,
    string        Qualification);
