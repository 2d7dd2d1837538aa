// BattleSkillPanel.cs imports Mortal.Management and takes nothing from it; this declares it.
namespace Mortal.Management
{
}
