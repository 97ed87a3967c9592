/*
 * Turns a gamepad's GUID string into readable vendor and model names by looking it up in two
 * static tables. GetType first tries the table for the running OS, then every platform's table,
 * and otherwise falls back to GetVendor, which matches only the first four characters of the GUID
 * against Vendors. The overloads that take a Gamepad only guard against null and pass its Guid on
 * to the string versions. AddName is the one method that writes to the shared tables, so any name
 * it stores is seen by every later GetType call.
 */
using System;
using System.Collections.Generic;

namespace Brivizo {
    /// <summary>
    /// Both lookup tables are built once by static initializers and shared by every caller. Their
    /// keys are stored in lowercase because every lookup lowercases its input first. Platforms maps
    /// an OS name to a table of whole-GUID keys, while Vendors is keyed by a four-character prefix.
    /// Any key of a different length or case in Vendors can never be matched.
    /// </summary>
    public static class GamepadTypes {
        //
        // Summary:
        //     Key is the vendor ID in lowercase.
        public static readonly Dictionary<string, string> Vendors = new Dictionary<string, string> {
            { "0d0f", "HORI" },
            { "d81d", "iBUFFALO" },
            { "6d04", "Logitech" },
            { "3807", "Mad Catz" },
            { "bd12", "SNES USB" },
            { "7e05", "Nintendo" },
            { "3628", "OUYA" },
            { "4c05", "Sony" },
            { "222c", "Qanba" },
            { "4f04", "Thrustmaster" },
            { "5e04", "Microsoft" }
        };

        //
        // Summary:
        //     First key is the OS, second key is the GUID in lowercase.
        public static readonly Dictionary<string, Dictionary<string, string>> Platforms = new Dictionary<string, Dictionary<string, string>> {
            {
                "Windows", new Dictionary<string, string> {
                    { "fa2d0100", "3DRUDDER" },
                    { "02200090", "8Bitdo NES30 Pro" },
                    { "20380900", "8Bitdo NES30 Pro" },
                    { "c82d0060", "8Bitdo SF30 Pro" },
                    { "c82d0061", "8Bitdo SF30 Pro Wireless" },
                    { "10280900", "8Bitdo SFC30 GamePad" },
                    { "a0053232", "8Bitdo Zero GamePad" },
                    { "8f0e1200", "Acme" },
                    { "341a3608", "Afterglow PS3 Controller" },
                    { "c0111352", "Battalife Joystick" },
                    { "6b140055", "bigben ps3padstreetnew" },
                    { "66f70500", "BrutalLegendTest" },
                    { "d81d0b00", "BUFFALO BSGP1601 Series " },
                    { "e8206058", "Cideko AK08b" },
                    { "5e04a102", "Controller (Xbox 360 Wireless Receiver for Windows)" },
                    { "5e048e02", "Controller (XBOX 360 For Windows)" },
                    { "26098888", "Cyber Gadget GameCube Controller" },
                    { "a30622f6", "Cyborg V.3 Rumble Pad" },
                    { "791d0103", "Dual Box WII" },
                    { "4f0423b3", "Dual Trigger 3-in-1" },
                    { "341a0108", "EXEQ RF USB Gamepad 8206" },
                    { "0d0f8500", "Fighting Commander 2016 PS3" },
                    { "0d0f8400", "Fighting Commander 5" },
                    { "0d0f8700", "Fighting Stick mini 4" },
                    { "0d0f8800", "Fighting Stick mini 4" },
                    { "0d0f2700", "FIGHTING STICK V3" },
                    { "75740000", "Fightstick TES" },
                    { "79000600", "G-Shark GS-GP702" },
                    { "26092625", "Gamecube Controller" },
                    { "8f0e0d31", "GAMEPAD 3 TURBO" },
                    { "28040140", "GamePad Pro USB" },
                    { "ffff0000", "GameStop Gamepad" },
                    { "45130010", "Generic USB Joystick" },
                    { "341a0302", "Hama Scorpad" },
                    { "0d0f4900", "Hatsune Miku Sho Controller" },
                    { "d8140862", "HitBox Edition Cthulhu+" },
                    { "0d0f5f00", "Hori Fighting Commander 4 (PS3)" },
                    { "0d0f5e00", "Hori Fighting Commander 4 (PS4)" },
                    { "0d0f4000", "Hori Fighting Stick Mini 3" },
                    { "0d0f6e00", "HORIPAD 4 (PS3)" },
                    { "0d0f6600", "HORIPAD 4 (PS4)" },
                    { "0d0fee00", "HORIPAD mini4" },
                    { "0d0f4d00", "HORIPAD3 A" },
                    { "25090017", "HRAP2 on PS/SS/N64 Joypad to USB BOX" },
                    { "8f0e1330", "HuiJia SNES Controller" },
                    { "d81d0f00", "iBUFFALO BSGP1204 Series" },
                    { "d81d1000", "iBUFFALO BSGP1204P Series" },
                    { "83056020", "iBuffalo SNES Controller" },
                    { "b5071403", "IMPACT BLACK" },
                    { "6f0e2401", "INJUSTICE FightStick for PS3" },
                    { "49190204", "Ipega PG-9023" },
                    { "6d0411c2", "Logitech Cordless Wingman" },
                    { "6d0416c2", "Logitech Dual Action" },
                    { "6d0418c2", "Logitech F510 Gamepad" },
                    { "6d0419c2", "Logitech F710 Gamepad" },
                    { "38075032", "Mad Catz FightPad PRO (PS3)" },
                    { "38075082", "Mad Catz FightPad PRO (PS4)" },
                    { "38078433", "Mad Catz FightStick TE S+ PS3" },
                    { "38078483", "Mad Catz FightStick TE S+ PS4" },
                    { "38078134", "Mad Catz FightStick TE2+ PS3" },
                    { "38078184", "Mad Catz FightStick TE2+ PS4" },
                    { "38078034", "Mad Catz TE2 PS3 Fightstick" },
                    { "38078084", "Mad Catz TE2 PS4 Fightstick" },
                    { "38078532", "Madcatz Arcade Fightstick TE S PS3" },
                    { "38073888", "Madcatz Arcade Fightstick TE S+ PS3" },
                    { "38071888", "MadCatz SFIV FightStick PS3" },
                    { "38078081", "MADCATZ SFV Arcade FightStick Alpha PS4" },
                    { "830531b0", "MaxfireBlaze3" },
                    { "25090128", "Mayflash Arcade Stick" },
                    { "79004418", "Mayflash GameCube Controller" },
                    { "79004318", "Mayflash GameCube Controller Adapter" },
                    { "8f0e1030", "Mayflash USB Adapter for original Sega Saturn controller" },
                    { "2509e803", "Mayflash Wii Classic Controller" },
                    { "79000018", "Mayflash WiiU Pro Game Controller Adapter (DInput)" },
                    { "25096688", "MP-8866 Super Dual Box" },
                    { "100801e5", "NEXT SNES Controller" },
                    { "bd1215d0", "Nintendo Retrolink USB Super SNES Classic Controller" },
                    { "7e050920", "Nintendo Switch Pro Controller" },
                    { "7e050620", "Joy-Con (L)" },
                    { "7e050720", "Joy-Con (R)" },
                    { "4b12014d", "NYKO AIRFLO" },
                    { "36280100", "OUYA Game Controller" },
                    { "120cf60e", "P4 Wired Gamepad" },
                    { "8f0e0300", "Piranha xtreme" },
                    { "d6206dca", "PowerA Pro Ex" },
                    { "8f0e7530", "PS (R) Gamepad" },
                    { "e3059605", "PS to USB convert cable" },
                    { "10080100", "PS1 USB" },
                    { "10080300", "PS2 USB" },
                    { "4c056802", "PS3 Controller" },
                    { "88880803", "PS3 Controller" },
                    { "25090500", "PS3 DualShock" },
                    { "10008200", "PS360+ v1.66" },
                    { "4c05a00b", "PS4 Controller" },
                    { "4c05c405", "PS4 Controller" },
                    { "4c05cc09", "PS4 Controller" },
                    { "300f0011", "QanBa Arcade JoyStick 1008" },
                    { "300f1611", "QanBa Arcade JoyStick 4018" },
                    { "222c0020", "QANBA DRONE ARCADE JOYSTICK" },
                    { "300f1210", "QanBa Joystick Plus" },
                    { "341a0104", "QanBa Joystick Q4RAF" },
                    { "222c0223", "Qanba Obsidian Arcade Joystick PS3 Mode" },
                    { "222c0023", "Qanba Obsidian Arcade Joystick PS4 Mode" },
                    { "32150003", "Razer Hydra" },
                    { "0d0f1100", "REAL ARCADE PRO.3" },
                    { "0d0f6a00", "Real Arcade Pro.4" },
                    { "0d0f6b00", "Real Arcade Pro.4" },
                    { "0d0f8a00", "Real Arcade Pro.4" },
                    { "0d0f8b00", "Real Arcade Pro.4" },
                    { "0d0f7000", "REAL ARCADE PRO.4 VLX" },
                    { "0d0f2200", "REAL ARCADE Pro.V3" },
                    { "0d0f5b00", "Real Arcade Pro.V4" },
                    { "0d0f5c00", "Real Arcade Pro.V4" },
                    { "79001100", "Retrolink SNES Controller" },
                    { "00f00300", "RetroUSB.com RetroPad" },
                    { "00f0f100", "RetroUSB.com Super RetroPort" },
                    { "6b14010d", "Revolution Pro Controller" },
                    { "6f0e1e01", "Rock Candy Gamepad for PS3" },
                    { "4f0403d0", "run'n'drive" },
                    { "a3061af5", "Saitek Cyborg" },
                    { "a30623f6", "Saitek Cyborg V.1 Game pad" },
                    { "300f1201", "Saitek Dual Analog Pad" },
                    { "a3060cff", "Saitek P2500 Force Rumble Pad" },
                    { "a3060c04", "Saitek P2900" },
                    { "300f1001", "Saitek P480 Rumble Pad" },
                    { "a3060b04", "Saitek P990 Dual Analog Pad" },
                    { "300f1101", "saitek rumble pad" },
                    { "0005289b", "Saturn_Adapter_2.0" },
                    { "9b280500", "Saturn_Adapter_2.0" },
                    { "341a0208", "SL-6555-SBK" },
                    { "8f0e0800", "SpeedLink Strike FX Wireless" },
                    { "ff113133", "SVEN X-PAD" },
                    { "fa190706", "Team 5" },
                    { "b5071203", "Techmobility X6-38V" },
                    { "4f0415b3", "Thrustmaster Dual Analog 2" },
                    { "4f0400b3", "Thrustmaster Firestorm Dual Power" },
                    { "4f0404b3", "Thrustmaster Firestorm Dual Power 3" },
                    { "66660488", "TigerGame PS/PS2 Game Controller Adapter" },
                    { "d9040200", "TwinShock PS2" },
                    { "38076652", "UnKnown" },
                    { "63252305", "USB Vibration Joystick (BM)" },
                    { "79001b18", "Venom Arcade Joystick" },
                    { "450c2043", "XEOX Gamepad SL-6556-BK" },
                    { "17274431", "XiaoMi Game Controller" },
                    { "78696e70", "XInput Controller" }
                }
            },
            {
                "Mac OS X", new Dictionary<string, string> {
                    { "02200090", "8Bitdo NES30 Pro" },
                    { "c82d0190", "8Bitdo NES30 Pro" },
                    { "20380900", "8Bitdo NES30 Pro" },
                    { "10280900", "8Bitdo SFC30 GamePad Joystick" },
                    { "a0053232", "8Bitdo Zero GamePad" },
                    { "830531b0", "Cideko AK08b" },
                    { "26098888", "Cyber Gadget GameCube Controller" },
                    { "a30622f6", "Cyborg V.3 Rumble Pad" },
                    { "79000600", "G-Shark GP-702" },
                    { "ad1b01f9", "Gamestop BB-070 X360 Controller" },
                    { "4753616d", "GameStop Gamepad" },
                    { "0d0f5f00", "HORI Fighting Commander 4 PS3" },
                    { "0d0f5e00", "HORI Fighting Commander 4 PS4" },
                    { "0d0f4d00", "HORI Gem Pad 3" },
                    { "0d0f6e00", "HORIPAD 4 (PS3)" },
                    { "0d0f6600", "HORIPAD FPS PLUS 4" },
                    { "8f0e1330", "HuiJia SNES Controller" },
                    { "83056020", "iBuffalo USB 2-axis 8-button Gamepad" },
                    { "6d0416c2", "Logitech F310 Gamepad (DInput)" },
                    { "6d0418c2", "Logitech F510 Gamepad (DInput)" },
                    { "6d041fc2", "Logitech F710 Gamepad (XInput)" },
                    { "6d0419c2", "Logitech Wireless Gamepad (DInput)" },
                    { "38075032", "Mad Catz FightPad PRO (PS3)" },
                    { "38075082", "Mad Catz FightPad PRO (PS4)" },
                    { "79004418", "Mayflash GameCube Controller" },
                    { "2509e803", "Mayflash Wii Classic Controller" },
                    { "79000018", "Mayflash WiiU Pro Game Controller Adapter (DInput)" },
                    { "d814cecf", "MC Cthulhu" },
                    { "100801e5", "NEXT SNES Controller" },
                    { "7e050920", "Nintendo Switch Pro Controller" },
                    { "7e050620", "Joy-Con (L)" },
                    { "7e050720", "Joy-Con (R)" },
                    { "8f0e0300", "Piranha xtreme" },
                    { "d6206dca", "PowerA Pro Ex" },
                    { "4c056802", "PS3 Controller" },
                    { "4c05a00b", "Sony DualShock 4 Wireless Adaptor" },
                    { "4c05c405", "PS4 Controller" },
                    { "4c05cc09", "Sony DualShock 4 V2" },
                    { "891600fd", "Razer Onza TE" },
                    { "32150010", "Razer RAIJU" },
                    { "3215030a", "Razer Wildcat" },
                    { "79001100", "Retrolink SNES Controller" },
                    { "6b14010d", "Revolution Pro Controller" },
                    { "c624fefa", "Rock Candy Gamepad for PS3" },
                    { "81177e05", "Sega Saturn" },
                    { "b4040a01", "Sega Saturn USB Gamepad" },
                    { "351221ab", "SFC30 Joystick" },
                    { "5e048e02", "X360 Controller" },
                    { "11012014", "SteelSeries Nimbus" },
                    { "38102014", "SteelSeries Nimbus" },
                    { "11011714", "SteelSeries Stratus XL" },
                    { "4f0415b3", "Thrustmaster Dual Analog 3.2" },
                    { "4f0400b3", "Thrustmaster Firestorm Dual Power" },
                    { "bd1215d0", "Tomee SNES USB Controller" },
                    { "10080100", "Twin USB Joystick" },
                    { "57696f74", "Wii U Pro Controller" },
                    { "c624045d", "Xbox 360 Wired Controller" },
                    { "5e04d102", "Xbox One Wired Controller" },
                    { "5e04dd02", "Xbox One Wired Controller" },
                    { "5e04e302", "Xbox One Wired Controller" },
                    { "5e04e002", "Xbox Wireless Controller" },
                    { "5e04ea02", "Xbox Wireless Controller" },
                    { "5e04fd02", "Xbox Wireless Controller" },
                    { "17274431", "XiaoMi Game Controller" },
                    { "120c100e", "ZEROPLUS P4 Gamepad" }
                }
            },
            {
                "Linux", new Dictionary<string, string> {
                    { "02200090", "8Bitdo NES30 Pro" },
                    { "20380900", "8Bitdo NES30 Pro" },
                    { "c82d2038", "8Bitdo NES30 Pro" },
                    { "c82d0061", "8Bitdo SF30 Pro" },
                    { "c82d0190", "8Bitdo NES30 Pro 8Bitdo NES30 Pro" },
                    { "10280900", "8Bitdo SFC30 GamePad" },
                    { "c82d3028", "8Bitdo SFC30 GamePad" },
                    { "a0053232", "8Bitdo Zero GamePad" },
                    { "6f0e3901", "Afterglow Wired Controller for Xbox One" },
                    { "10008200", "Akishop Customs PS360+ v1.66" },
                    { "050b0045", "ASUS Gamepad" },
                    { "66666706", "boom PSX to PC Converter" },
                    { "e8206058", "Cideko AK08b" },
                    { "26098888", "Cyber Gadget GameCube Controller" },
                    { "a30622f6", "Cyborg V.3 Rumble Pad" },
                    { "b4040a01", "CYPRESS USB Gamepad" },
                    { "79000600", "DragonRise Inc. Generic USB Joystick" },
                    { "6f0e3001", "EA Sports PS3 Controller" },
                    { "341a05f7", "GameCube {HuiJia USB box}" },
                    { "4753616d", "GS gamepad" },
                    { "6f0e0104", "Gamestop Logic3 Controller" },
                    { "6f0e1304", "Generic X-Box pad" },
                    { "6f0e1f01", "Generic X-Box pad" },
                    { "f025c183", "Goodbetterbest Ltd USB Controller" },
                    { "7900d418", "GPD Win 2 Controller" },
                    { "28040140", "Gravis GamePad Pro USB " },
                    { "8f0e0610", "GreenAsia Electronics 4Axes 12Keys GamePad " },
                    { "8f0e0300", "GreenAsia Inc. USB Joystick" },
                    { "8f0e1200", "GreenAsia Inc. USB Joystick" },
                    { "addeefbe", "Hidromancer Game Controller" },
                    { "d8140862", "HitBox (PS3/PC) Analog Mode" },
                    { "c911f055", "HJC Game GAMEPAD" },
                    { "0d0f0d00", "hori" },
                    { "0d0f1000", "HORI CO. LTD. FIGHTING STICK 3" },
                    { "0d0f6a00", "HORI CO. LTD. Real Arcade Pro.4" },
                    { "0d0f6b00", "HORI CO. LTD. Real Arcade Pro.4" },
                    { "0d0f2200", "HORI CO. LTD. REAL ARCADE Pro.V3" },
                    { "0d0f5f00", "Hori Fighting Commander 4 (PS3)" },
                    { "0d0f5e00", "Hori Fighting Commander 4 (PS4)" },
                    { "ad1b01f5", "Hori Pad EX Turbo 2" },
                    { "0d0f6e00", "HORIPAD 4 (PS3)" },
                    { "0d0f6600", "HORIPAD 4 (PS4)" },
                    { "0d0f6700", "HORIPAD ONE" },
                    { "8f0e1330", "HuiJia SNES Controller" },
                    { "83056020", "iBuffalo SNES Controller" },
                    { "69646964", "idroid:con" },
                    { "b5071503", "impact" },
                    { "fd050030", "InterAct GoPad I-73000 (Fighting Game Layout)" },
                    { "49190204", "Ipega PG-9069 - Bluetooth Gamepad" },
                    { "6e050320", "JC-U3613M - DirectInput Mode" },
                    { "300f1001", "Jess Tech Dual Analog Rumble Pad" },
                    { "ba222010", "Jess Technology USB Game Controller" },
                    { "6f0e0103", "Logic3 Controller" },
                    { "6d0419c2", "Logitech F710 Gamepad (DInput)" },
                    { "6d0416c2", "Logitech Dual Action" },
                    { "6d041dc2", "Logitech F310 Gamepad (XInput)" },
                    { "6d041ec2", "Logitech F510 Gamepad (XInput)" },
                    { "6d041fc2", "Logitech F710 Gamepad (XInput)" },
                    { "6d0415c2", "Logitech Logitech Extreme 3D" },
                    { "6d0418c2", "Logitech RumblePad 2" },
                    { "6d0411c2", "Logitech WingMan Cordless RumblePad" },
                    { "38076652", "Mad Catz C.T.R.L.R " },
                    { "38075032", "Mad Catz FightPad PRO (PS3)" },
                    { "38075082", "Mad Catz FightPad PRO (PS4)" },
                    { "ad1b2ef0", "Mad Catz Fightpad SFxT" },
                    { "38078034", "Mad Catz fightstick (PS3)" },
                    { "38078084", "Mad Catz fightstick (PS4)" },
                    { "38078433", "Mad Catz FightStick TE S+ PS3" },
                    { "38078483", "Mad Catz FightStick TE S+ PS4" },
                    { "38071647", "Mad Catz Wired Xbox 360 Controller" },
                    { "38073847", "Mad Catz Wired Xbox 360 Controller (SFIV)" },
                    { "ad1b16f0", "Mad Catz Xbox 360 Controller" },
                    { "38071888", "MadCatz PC USB Wired Stick 8818" },
                    { "38073888", "MadCatz PC USB Wired Stick 8838" },
                    { "7900d218", "MAGIC-NS" },
                    { "79004418", "Mayflash GameCube Controller" },
                    { "78000600", "Microntek USB Joystick" },
                    { "5e040e00", "Microsoft SideWinder" },
                    { "5e048e02", "X360 Controller" },
                    { "5e04e302", "Microsoft X-Box One Elite pad" },
                    { "5e04d102", "Microsoft X-Box One pad v2" },
                    { "5e048502", "Microsoft X-Box pad (Japan)" },
                    { "5e048902", "Microsoft X-Box pad v2 (US)" },
                    { "d620ad0d", "Moga Pro" },
                    { "25096688", "MP-8866 Super Dual Box" },
                    { "100801e5", "NEXT SNES Controller" },
                    { "7e050920", "Nintendo Switch Pro Controller" },
                    { "7e050620", "Joy-Con (L)" },
                    { "7e050720", "Joy-Con (R)" },
                    { "7e053003", "Nintendo Wii Remote Pro Controller" },
                    { "01000100", "Nintendo Wiimote" },
                    { "0d050308", "Nostromo n45 Dual Analog Gamepad" },
                    { "55091072", "NVIDIA Controller" },
                    { "45130830", "NYKO CORE" },
                    { "5e040202", "Old Xbox pad" },
                    { "36280100", "OUYA Game Controller" },
                    { "ff113133", "PC Game Controller" },
                    { "6f0e6401", "PDP Battlefield One" },
                    { "d6206dca", "PowerA Pro Ex" },
                    { "ff114133", "PS2 Controller" },
                    { "341a3608", "PS3 Controller" },
                    { "4c056802", "PS3 Controller (Bluetooth)" },
                    { "504c5354", "PS3 Controller (Bluetooth)" },
                    { "4c05a00b", "PS4 Controller" },
                    { "4c05c405", "PS4 Controller" },
                    { "4c05cc09", "PS4 Controller" },
                    { "300f1211", "QanBa Arcade JoyStick" },
                    { "9b280300", "raphnet.net 4nes4snes v1.5" },
                    { "891601fd", "Razer Onza Classic Edition" },
                    { "891600fd", "Razer Onza Tournament" },
                    { "32150010", "Razer RAIJU" },
                    { "c624045d", "Razer Sabertooth" },
                    { "32150009", "Razer Serval" },
                    { "3215030a", "Razer Wildcat" },
                    { "79001100", "USB Gamepad1" },
                    { "00f00300", "RetroUSB.com RetroPad" },
                    { "00f0f100", "RetroUSB.com Super RetroPort" },
                    { "6b14010d", "Revolution Pro Controller" },
                    { "6f0e1e01", "Rock Candy Gamepad for PS3" },
                    { "6f0e4601", "Rock Candy Wired Controller for Xbox One" },
                    { "a30623f6", "Saitek Cyborg V.1 Game Pad" },
                    { "a3060cff", "Saitek P2500 Force Rumble Pad" },
                    { "a3060c04", "Saitek P2900 Wireless Pad" },
                    { "a3060901", "Saitek P880" },
                    { "a3060b04", "Saitek P990 Dual Analog Pad" },
                    { "a30618f5", "Saitek PLC Saitek P3200 Rumble Pad" },
                    { "c0168704", "Serial/Keyboard/Mouse/Joystick" },
                    { "f02521c1", "ShanWan Gioteck PS3 Wired Controller" },
                    { "63257505", "SHANWAN PS3/PC Gamepad" },
                    { "25090500", "Sony PS2 pad with SmartJoy adapter" },
                    { "de280112", "Steam Controller" },
                    { "de280211", "Steam Controller" },
                    { "de284211", "Steam Controller" },
                    { "de28fc11", "Steam Controller" },
                    { "de280212", "Steam Controller" },
                    { "de280511", "Steam Controller" },
                    { "de28ff11", "Steam Virtual Gamepad" },
                    { "ad1b38f0", "Street Fighter IV FightStick TE" },
                    { "66660488", "Super Joy Box 5 Pro" },
                    { "4f0420b3", "Thrustmaster 2 in 1 DT" },
                    { "4f0415b3", "Thrustmaster Dual Analog 4" },
                    { "4f0423b3", "Thrustmaster Dual Trigger 3-in-1" },
                    { "4f0400b3", "Thrustmaster Firestorm Dual Power" },
                    { "4f0408d0", "Thrustmaster Run N Drive Wireless" },
                    { "4f0409d0", "Thrustmaster Run N Drive Wireless PS3" },
                    { "bd1215d0", "Tomee SNES USB Controller" },
                    { "d81407cd", "Toodles 2008 Chimp PC/PS3" },
                    { "10080100", "Twin USB PS2 Adapter" },
                    { "10080300", "USB Gamepad" },
                    { "ac053232", "VR-BOX" },
                    { "5e041907", "X360 Wireless Controller" },
                    { "5e049102", "X360 Wireless Controller" },
                    { "5e04a102", "Xbox 360 Wireless Receiver (XBOX)" },
                    { "58622033", "Xbox 360 Wireless Controller" },
                    { "58622047", "Xbox Gamepad (userspace driver)" },
                    { "5e04ea02", "Xbox One Wireless Controller" },
                    { "5e04e002", "Xbox One Wireless Controller" },
                    { "5e04fd02", "Xbox One Wireless Controller" },
                    { "450c2043", "XEOX Gamepad SL-6556-BK" },
                    { "17274431", "XiaoMi Game Controller" },
                    { "c016e105", "Xin-Mo Xin-Mo Dual Arcade" },
                    { "120c100e", "ZEROPLUS P4 Gamepad" },
                    { "120c0500", "AxisPad" }
                }
            },
            {
                "Android", new Dictionary<string, string> {
                    { "31396664", "Microsoft X-Box 360 pad" },
                    { "66633565", "NVIDIA Controller" },
                    { "49416f72", "NVIDIA Controller" },
                    { "65616130", "NVIDIA Controller" },
                    { "30306130", "PS4 Controller" },
                    { "de280511", "Steam Controller" },
                    { "2055204a", "Twin USB Joystick" },
                    { "63333530", "Xbox Wireless Controller" }
                }
            },
            {
                "iOS", new Dictionary<string, string> {
                    { "616d6164", "MFi Gamepad" },
                    { "de280511", "Steam Controller" }
                }
            }
        };

        //
        // Summary:
        //     Get the gamepad vendor (loosely related to the USB VID id.)
        //
        // Parameters:
        //   gamepad:
        //     The gamepad device.
        public static string GetVendor(Gamepad gamepad) {
            // A null gamepad gives null here, while the string overload never returns null.
            // Callers that pass a device can get null, but callers that pass a GUID string always
            // get at least "Standard".
            if (gamepad != null)
                return GetVendor(gamepad.Guid);
            // Only a null gamepad reaches this line. A gamepad whose Guid is null still goes to
            // the string overload, which returns "Standard" for it.
            return null;
        }

        //
        // Summary:
        //     Get the gamepad vendor (loosely related to the USB VID id.)
        //
        // Parameters:
        //   guid:
        //     The gamepad guid.
        public static string GetVendor(string guid) {
            // The four-character prefix below needs at least four characters, so this check
            // protects Substring from throwing. For example, "ab" returns "Standard" without any
            // table lookup.
            if (guid == null || guid.Length < 4)
                return "Standard";
            // This check runs before the prefix lookup because "xinput" has no vendor prefix, and
            // its first four characters "xinp" would miss the table and give "Standard". The input
            // is lowercased and trimmed, so " XInput " also returns "XInput". GetType reaches this
            // line for such GUIDs, which is how GetType("xinput") ends as "XInput Gamepad".
            if (guid.ToLowerInvariant().Trim() == "xinput")
                return "XInput";

            // Only the first four characters are used, and they are lowercased to match the
            // lowercase keys. They are not trimmed, so a GUID with leading spaces gets a shifted
            // prefix that will not match. Example: "ABCD1234" gives the key "abcd".
            string key = guid.Substring(0, 4).ToLowerInvariant();

            // A prefix found in Vendors returns that entry's name directly. "abcd" is not a key in
            // the table, so the "ABCD1234" example continues to the fallback.
            if (Vendors.TryGetValue(key, out string vendor))
                return vendor;
            // This is the same "Standard" returned for short or null GUIDs, so callers cannot tell
            // an unknown vendor from unusable input. GetType adds " Gamepad" to this result,
            // giving "Standard Gamepad".
            return "Standard";
        }

        //
        // Summary:
        //     Get the most relevant gamepad name/type.
        //
        // Parameters:
        //   gamepad:
        //     The gamepad device.
        public static string GetType(Gamepad gamepad) {
            // This overload has the same null guard as the Gamepad overload of GetVendor. It
            // returns null only for a null device and otherwise gives whatever the string overload
            // returns for gamepad.Guid.
            if (gamepad != null)
                return GetType(gamepad.Guid);
            // A null device gives null, whereas the string overload answers even a null GUID with
            // "Standard Gamepad".
            return null;
        }

        //
        // Summary:
        //     Get the most relevant gamepad name/type.
        //
        // Parameters:
        //   guid:
        //     The gamepad guid.
        public static string GetType(string guid) {
            // A null GUID returns the same text as an unknown GUID from an unknown vendor, so
            // "Standard Gamepad" can mean either case. Returning here also keeps the
            // ToLowerInvariant calls below from running on null.
            if (guid == null)
                return "Standard Gamepad";

            // The OS-specific table is tried only when Platform.OS equals one of the Platforms
            // keys exactly. The dictionary uses the default case-sensitive string comparer, so
            // "Mac OS X" matches but "mac os x" does not. When there is no match, control goes
            // straight to the search over all platforms.
            if (Platforms.TryGetValue(Platform.OS, out Dictionary<string, string> platform)) {
                // The whole GUID is lowercased but not trimmed before the lookup. The same GUID
                // can map to different names under different platforms, which is why the current
                // OS's table is checked first. That way its name wins over any other platform's
                // entry for the same GUID.
                if (platform.TryGetValue(guid.ToLowerInvariant(), out string lookup))
                    return lookup;
            }
            
            // Try a generic search even though the platform is wrong...
            foreach (KeyValuePair<string, Dictionary<string, string>> p in Platforms) {
                // The current platform's table is visited again here; it has already missed, so it
                // cannot match. The first table in enumeration order that holds the GUID supplies
                // the name. When several other platforms share a GUID with different names, the
                // one returned depends on Dictionary enumeration order. Tables added through
                // AddName, under any OS string, are searched here too. Example: "ABCD1234" is
                // lowercased to "abcd1234", is found in no table, and falls through.
                if (p.Value.TryGetValue(guid.ToLowerInvariant(), out string lookup2))
                    return lookup2;
            }
            
            // With no match, return the generic vendor type
            return GetVendor(guid) + " Gamepad";
        }

        //
        // Summary:
        //     Add a gamepad name to the lookup, if a name can't be determined with
        //     Brivizo.GamepadTypes.GetType(Microsoft.Xna.Framework.Input.Gamepad).
        //
        // Parameters:
        //   os:
        //     The target
        //     Microsoft.Xna.Framework.Platform.OS.
        //
        //   guid:
        //     The gamepad guid for the type.
        //
        //   name:
        //     The friendly name for the gamepad type.
        //
        //   replace:
        //     Replace an existing entry?
        //
        // Returns:
        //     True if the type was added.
        public static bool AddName(string os, string guid, string name, bool replace) {
            // If any of the three arguments fails the IsNullOrEmpty(false) check, the method
            // returns false before any table is touched. This means a rejected call never creates
            // an empty platform entry.
            if (os.IsNullOrEmpty(false) || guid.IsNullOrEmpty(false) || name.IsNullOrEmpty(false))
                return false;

            // The GUID is lowercased so that GetType, which lowercases its own input, can find it.
            // It is stored without trimming, so "ABC1 " is stored as "abc1 ". Such a key is found
            // only by a lookup with the same trailing space.
            guid = guid.ToLowerInvariant();
            // "xinput" is refused after trimming, so its name always comes from the vendor
            // fallback and GetType keeps returning "XInput Gamepad" for it. The trim is used only
            // for this comparison and does not change the stored key.
            if (guid.Trim() == "xinput")
                return false;
            
            // Create a platform entry, if it doesn't exist...
            if (!Platforms.ContainsKey(os))
                Platforms[os] = new Dictionary<string, string>();

            // Try to add a GUID name...
            if (replace || !Platforms[os].ContainsKey(guid)) {
                // The indexer both inserts and overwrites. For an OS key created just above, the
                // GUID cannot already exist, so the add always succeeds. The OS key is
                // case-sensitive: "windows" creates a separate table that GetType uses first only
                // when Platform.OS is exactly "windows", but the search over all platforms still
                // finds it.
                Platforms[os][guid] = name;
                // This returns true both for a new entry and for a replaced one, so callers cannot
                // tell the two cases apart.
                return true;
            }
            
            // This line is reached only when the GUID already exists under that OS and replace is
            // false. The existing name is kept unchanged.
            return false;
        }
    }
}
