# Writes the Ruby Marshal fixtures into xp/, vx/ and ace/, from small classes named like the
# game's. Run from this folder: ruby make_ruby_fixtures.rb
require 'fileutils'

%w[Game_System Game_Switches Game_Variables Game_Actor Game_Actors Game_Party].each do |name|
  Object.const_set(name, Class.new)
end
module RPG
  %w[System Item Weapon Armor].each { |name| const_set(name, Class.new) }
end

def obj(klass, vars)
  o = klass.allocate
  vars.each { |name, value| o.instance_variable_set("@#{name}", value) }
  o
end

def dump(path, *roots)
  FileUtils.mkdir_p(File.dirname(path))
  File.open(path, 'wb') { |f| roots.each { |root| Marshal.dump(root, f) } }
end

def data(dir, ext, items, weapons, armors)
  dump("#{dir}/Data/Items.#{ext}", [nil] + items.map.with_index(1) { |n, i| obj(RPG::Item, id: i, name: n) })
  dump("#{dir}/Data/Weapons.#{ext}", [nil] + weapons.map.with_index(1) { |n, i| obj(RPG::Weapon, id: i, name: n) })
  dump("#{dir}/Data/Armors.#{ext}", [nil] + armors.map.with_index(1) { |n, i| obj(RPG::Armor, id: i, name: n) })
end

# XP: a dump a part; integer XP and named bonus stats, one stored in 4 bytes.
xp_actor = obj(Game_Actor, name: 'Aluxes', exp: 5000, maxhp_plus: -16777217, maxsp_plus: 0,
                           str_plus: 200, dex_plus: 0, agi_plus: 0, int_plus: 0)
dump('xp/Save1.rxdata', [], 0, obj(Game_System, {}),
     obj(Game_Switches, data: [nil, true]), obj(Game_Variables, data: [nil, 150]),
     obj(Game_Actors, data: [nil, xp_actor]),
     obj(Game_Party, gold: 1500, items: { 1 => 2 }, weapons: {}, armors: {}))

# VX: as XP, with fewer switches in the save than System names.
vx_actor = obj(Game_Actor, name: 'Ralph', exp: 300, maxhp_plus: 0, maxmp_plus: 0,
                           atk_plus: 0, def_plus: 0, spi_plus: 0, agi_plus: 0)
dump('vx/Save1.rvdata', [], 0, obj(Game_System, {}),
     obj(Game_Switches, data: [nil, true]), obj(Game_Variables, data: [nil, 150, 7]),
     obj(Game_Actors, data: [nil, vx_actor]),
     obj(Game_Party, gold: 1500, items: { 1 => 2 }, weapons: { 1 => 1 }, armors: {}))
dump('vx/Data/System.rvdata', obj(RPG::System, switches: [nil, 'Door open', '', 'Bridge down'],
                                               variables: [nil, 'Steps', 'Coins']))
data('vx', 'rvdata', ['Potion'], ['Club'], ['Leather Shield'])

# VX Ace: a header dump, then a hash of the game objects; XP by class, and @param_plus.
ace_actor = obj(Game_Actor, name: 'Eric', exp: { 1 => 1200 }, param_plus: [0, 0, 150, 0, 0, 0, 0, 0])
dump('ace/save/Save01.rvdata2', { characters: [], playtime_s: '00:01:00' },
     { system: obj(Game_System, {}),
       switches: obj(Game_Switches, data: [nil, false]), variables: obj(Game_Variables, data: [nil, 0]),
       actors: obj(Game_Actors, data: [nil, ace_actor]),
       party: obj(Game_Party, gold: 1500, items: { 1 => 3, 2 => 1 }, weapons: { 1 => 1 }, armors: { 1 => 1 }) })
data('ace', 'rvdata2', ['Potion', 'Hi-Potion'], ['Hand Axe'], ['Casual Clothes'])
